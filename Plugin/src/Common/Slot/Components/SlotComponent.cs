/*
 * Defines the base lifecycle for slot components and four concrete components built on it.
 * SlotComponent has empty virtual hooks; subclasses override them, keep what Load hands them and
 * use it in Initialize and Subscribe. StartBonusComponent sends an OnBonus message carrying an
 * awaiter, waits for it and, if the awaiter's result is false, asks the game service to cancel
 * bonus restore. It then reports BonusFinished and resumes the slot, and its state-machine variant
 * resumes through the game state machine instead. StickyWildComponent puts sticky-wild creation in
 * front of the free-spin transition animations and removes those entities when free spins end or
 * gift spins arrive. SubstituteWildComponent clears substitute entities after each request.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Events;
using Evtero.Scene;
using Evtero.SceneV2;
using Plugin.Common.Slot.EnvironmentComponents;
using static Plugin.Common.Slot.Events.SlotEvents;
using Plugin.Common.Slot.ReelEngineExtentions;
using Plugin.Common.Slot.Slot;
using Plugin.Common.Slot.Slot.Slot57;
using Plugin.MiniGame;
using Plugin.VideoSlot;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.EventArgs.FreeSpins;
using Slots.Common;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;
using StartGameResponse = Slots.Common.Plugin.Model.StartGameResponse;

namespace Plugin.Common.Slot.Components
{
	/// <summary>
	/// The hooks are empty, so overrides call base only to keep the chain intact. Subclasses read
	/// fields set in Load, so Load has to run before Initialize and Subscribe.
	/// </summary>
	public abstract class SlotComponent : ISlotComponent, IDisposable
	{
		protected MachineEnvironment MachineEnvironment;
		protected bool _isDisposed;

		private GameStateMachine<SpinResponse> _stateMachine;

		protected GameStateMachine<SpinResponse> GameStateMachine { get { return _stateMachine; } }

		public virtual ComponentResponsibilityType Type
		{
			get { return ComponentResponsibilityType.Slot; }
		}

		/// <summary>
		/// This stores the environment and resolves the base game state machine, which subclasses
		/// reach through GameStateMachine.
		/// </summary>
		public void SetGameEnvironment(MachineEnvironment environment)
		{
			MachineEnvironment = environment;
			_stateMachine = environment.GetGameStateMachine<GameStateMachine<SpinResponse>>();
		}
		public virtual void Load(LoadContext context) {}

		public virtual void Initialize() { }
		public virtual void Deinitialize() { }
		public virtual void OnGameSceneLoaded(SceneObject scene) { }
		public virtual void Subscribe() { }
		public virtual void Unload(LoadContext context) { }
		public virtual void Unsubscribe() { }

		public virtual void Dispose()
		{
			// Dispose only sets the flag, which subclasses can check through _isDisposed.
			_isDisposed = true;
		}
	}

	public class StartBonusComponent : SlotComponent
	{
		protected BaseReelsGame _reelsGame;
		protected ResponseWrapper _responseWrapper;
		protected GameFeatureManager _gameFeatureManager;
		protected GameService _gameService;
		protected GameInfo _gameInfo;

		public override void Initialize()
		{
			base.Initialize();
			// The bet manager is read from MachineEnvironment, so SetGameEnvironment must have
			// been called before Initialize.
			_gameFeatureManager = MachineEnvironment.BetManager;
		}

		public override void Load(LoadContext context)
		{
			base.Load(context);
			_reelsGame = context.ReelsGame;
			_gameService = context.GameService;
			_gameInfo = context.GameInfo;
			_responseWrapper = context.ResponseWrapper;
		}

		public override void Subscribe()
		{
			base.Subscribe();
			_reelsGame.BonusRecovery += OnBonusRecovery;
			_reelsGame.Bonus += OnBonus;
		}

		public override void Unsubscribe()
		{
			base.Unsubscribe();
			// The null check covers an Unsubscribe call that comes without an earlier Load.
			if (_reelsGame != null)

			{
				_reelsGame.BonusRecovery -= OnBonusRecovery;
				_reelsGame.Bonus -= OnBonus;
			}
		}

		/// <summary>
		/// The popup messages wrap the start call; StartBonus is awaited, so PopupIsClosed
		/// is sent after the bonus ends.
		/// </summary>
		protected virtual async void OnBonusRecovery()
		{
			MachineEnvironment.EventAggregator.SendMessage<PopupIsOpened>();
			await StartBonus(true);
			MachineEnvironment.EventAggregator.SendMessage<PopupIsClosed>();
		}

		protected void OnBonus()
		{
			// StartBonus is not awaited here. This method returns at StartBonus's first await, and
			// the remaining steps run once the awaiter completes.
			StartBonus(false);
		}

		protected virtual StartParams GetStartParams(bool isRestored)
		{
			// StartRound comes from the game response's bonusLevel, and the line count and bet
			// come from the bet manager set in Initialize.
			return new StartParams
			{
				IsRestored = isRestored,
				StartRound = _responseWrapper.GameResponse.bonusLevel,
				LinesCount = _gameFeatureManager.LinesCount,
				Bet = _gameFeatureManager.Feature
			};
		}

		protected virtual async Task StartBonus(bool isRestored)
		{
			// A reference is added before the message is sent, so the await below waits until
			// whoever handles OnBonus completes the awaiter.
			var awaiter = new Awaiter<bool> (true);
			bool bonusGameCompleted = true;
			awaiter.AddRef();
			MachineEnvironment.EventAggregator.SendMessage(new OnBonus(awaiter, GetStartParams(isRestored)));
			await awaiter;
			// If the result is false, the game service is asked to cancel bonus restore for this
			// game type and subtype, and bonusGameCompleted is taken from its reply. Any
			// exception, including cancellation, is swallowed and leaves bonusGameCompleted true.
			if (awaiter.Result == false)
			{
				try
				{
					Task<StartGameResponse> response = _gameService.CancelBonusRestore(_gameInfo.gameTypeId,
						_gameInfo.gameSubTypeId);
					await response;
					bonusGameCompleted = response.Result.bonusGameCompleted;

				}
				catch (OperationCanceledException)
				{

				}
				catch (Exception)
				{

				}
				
			}
			// BonusFinished is sent and the slot resumes on every path, even after a failed cancel
			// request.
			MachineEnvironment.EventAggregator.SendMessage<BonusFinished>();
			ResumeSlot(bonusGameCompleted);
		}

		protected virtual void ResumeSlot(bool bonusGameCompleted)
		{
			// The base version ignores bonusGameCompleted and moves the reels logic to the
			// NextProcess state.
			ReelsStates.GoTo(_reelsGame.GameLogic, ReelsStates.NextProcess);
		}
	}

	internal class StateMachineStartBonusComponent : StartBonusComponent
	{
		private GameStateMachine<SpinResponse> _gameStateMachine;
		public override void Initialize()
		{
			base.Initialize();
			_gameStateMachine = _reelsGame.GameEnvironment.GetGameStateMachine<GameStateMachine<SpinResponse>>();
			// This variant reacts to the state machine's Bonus and BonusRecovery states, on top of
			// the reels-game events the base class subscribes in Subscribe.
			_gameStateMachine.Bonus.Entered += OnBonus;
			_gameStateMachine.BonusRecovery.Entered += OnBonusRecovery;
		}

		public override void Unsubscribe()
		{
			base.Unsubscribe();
			if(_gameStateMachine != null)
			{
				_gameStateMachine.Bonus.Entered -= OnBonus;
				_gameStateMachine.BonusRecovery.Entered -= OnBonusRecovery;
			}
		}

		protected override void ResumeSlot(bool bonusGameCompleted)
		{
			// The recovery response stays marked as a bonus when the bonus was reported
			// incomplete; for example, bonusGameCompleted false sets IsBonus true. The state
			// machine then resumes.
			_gameStateMachine.BonusRecovery.CurrentResponse.IsBonus = !bonusGameCompleted;
			_gameStateMachine.Resume();
		}

	}

	internal class StickyWildComponent : StickyIconComponent
	{
		protected ReelEngine _reelEngine;

		protected BaseReelsGame _reelsGame;
		private GameEnvironment _gameEnvironment;
		protected IGraphicsSlotParams _slotParams;
		protected ResponseWrapper _responseWrapper;

		/// <summary>
		/// This is the icon id whose restored positions get sticky-wild entities.
		/// </summary>
		protected readonly int StickyWildId;

		public StickyWildComponent(int stickyWildId)
		{
			StickyWildId = stickyWildId;
		}

		public override void Load(LoadContext context)
		{
			_gameEnvironment = context.GameEnvironment;
			_slotParams = context.SlotParams;
			_reelsGame = context.ReelsGame;
			_responseWrapper = context.ResponseWrapper;
		}

		public override void ProcessEnvironment(MachineEnvironment environment)
		{
			base.ProcessEnvironment(environment);
			// This relies on Load having set _gameEnvironment before ProcessEnvironment runs.
			_reelEngine = _gameEnvironment.ReelEngine;
		}

		public override void Initialize()
		{
			// LazyAction builds the sticky-wild action when the transition plays, so it reads the
			// response at that moment. The existing animation then runs after it. Recovery from
			// idle replaces the animation instead of chaining onto it.
			_reelsGame.GameLogic.NextProcessToStartFreeSpin.Animation = new SequenceAction(
				new LazyAction(CreateStickyWildAction),
				_reelsGame.GameLogic.NextProcessToStartFreeSpin.Animation);

			_reelsGame.GameLogic.NextProcessToFreeSpin.Animation = new SequenceAction(
				new LazyAction(CreateStickyWildAction),
				_reelsGame.GameLogic.NextProcessToFreeSpin.Animation);

			_reelsGame.GameLogic.IdleToFreeSpinsRecovery.Animation = new LazyAction(CreateStickyWildAction);
		}

		public override void Subscribe()
		{
			_reelsGame.EndFreeSpins += ReelsGameOnEndFreeSpins;
			_reelsGame.IsGiftFreeSpinsGained += ReelsGameOnIsGiftFreeSpinsGained;
		}

		private void ReelsGameOnIsGiftFreeSpinsGained(IsGiftFreeSpins message)
		{
			// Gift spins clear every sticky-wild entity, and other free spins keep them.
			if (message.IsGiftSpins)
			{
				_reelEngine.EntitiesEngine.RemoveEntitiesByFilter(StickyWildSystem.StickyWildMarker);
			}
		}

		public override void Unsubscribe()
		{
			if (_reelsGame != null)
			{
				_reelsGame.EndFreeSpins -= ReelsGameOnEndFreeSpins;
				_reelsGame.IsGiftFreeSpinsGained -= ReelsGameOnIsGiftFreeSpinsGained;
			}
		}

		private void ReelsGameOnEndFreeSpins(End end)
		{
			_reelEngine.EntitiesEngine.RemoveEntitiesByFilter(StickyWildSystem.StickyWildMarker);
		}

		protected virtual AbstractIntervalAction CreateStickyWildAction()
		{
			// The current spin result is preferred, with the game response's last spin result as
			// the fallback.
			SpinResult spinResult = _responseWrapper.SpinResult ?? _responseWrapper.GameResponse.lastSpinResult;
			var viewReels = spinResult.viewReels; 
			var restoredIconsIndexes = spinResult.restoredIconsIndexes;
			EmptyAction action = new EmptyAction();

			// When there are no restored indexes, the result is an empty action that does nothing.
			if (restoredIconsIndexes == null)
				return action;

			return InitStickyWildAction(restoredIconsIndexes, viewReels, action);
		}

		protected virtual EmptyAction InitStickyWildAction(List<int> restoredIconsIndexes, List<List<int>> viewReels, EmptyAction action)
		{
			foreach (var idx in restoredIconsIndexes)
			{
				var reelIndex = idx % _slotParams.SlotColumns;
				var lineIndex = idx / _slotParams.SlotColumns;
				var drawIdx = viewReels[lineIndex][reelIndex];

				if (drawIdx == StickyWildId)
				{
					// Each matching position adds a handler to Beginning. Duration is overwritten
					// on each match, so it ends up as the collect duration of the last match.
					action.Beginning += () => _reelsGame.ReelEngine.CreateStickyWildEntity(reelIndex, lineIndex, drawIdx, _reelsGame.ReelEngine.IconModel);
					action.Duration = _reelsGame.ReelEngine.IconModel.Icon(drawIdx).CollectParallelAction().Duration;
				}
			}
			return action;
		}
	}

	internal class SubstituteWildComponent : EnvironmentComponent
	{
		protected BaseReelsGame _reelsGame;
		protected Evtero.Entities.Engine _engine;
		protected IIconModel _iconModel;
		protected ResponseWrapper _responseWrapper;

		public override void ProcessEnvironment(MachineEnvironment environment)
		{
			_engine = environment.ReelEngine.EntitiesEngine;
			_iconModel = environment.IconModel;
		}

		public override void Load(LoadContext context)
		{
			_reelsGame = context.ReelsGame;
			_responseWrapper = context.ResponseWrapper;
		}

		public override void Subscribe()
		{
			// If Load has not set _reelsGame, no subscription is made and substitute entities are
			// never cleared here.
			if (_reelsGame != null)
			{
				_reelsGame.EndMakeRequest += RemoveSubstitutedIcons;
			}
		}

		protected void RemoveSubstitutedIcons()
		{
			// Every entity with the substitute marker is removed when a request ends.
			_engine.RemoveEntitiesByFilter(SubstituteSystem.SubstituteMarker);
		}

		public override void Unsubscribe()
		{
			if (_reelsGame != null)
			{
				_reelsGame.EndMakeRequest -= RemoveSubstitutedIcons;
			}
		}
	}
}
