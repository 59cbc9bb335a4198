/*
 * Plays the Aramis curtain feature. After a spin, Run looks for the curtain icon ID at the same
 * position in every inner list of the view reels. If it finds one, it lowers that reel's curtain
 * after a delay while the musketeer animates, and holds the caller's awaiter until the animation
 * is done. The matching curtain-up action is kept and started when the next spin request begins.
 * Free spins ending, or gift free spins being gained, clear both holders and tell
 * MusketeerComponent the musketeer is gone. Load must precede Initialize, which subscribes through
 * the reels game that Load stores.
 */
using System;
using System.Collections.Generic;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Actions;
using Evtero.Scene;
using Evtero.States;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.Footer;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;
using ReelsEngine.EventArgs;
using FreeSpins = ReelsEngine.EventArgs.FreeSpins;

namespace Plugin.Common.Slot.Slot.Slot65
{
	class Slot65CurtainComponent : SlotComponent, IMusketeerType,
		IListener<FreeSpins.End>, IRunnerComponent
	{
		private SceneObject _gameScene;
		private ResponseWrapper _responseWrapper;

		// The musketeer
		private SceneObject _musketeerHolder;
		// The curtain
		private SceneObject _curtainHolder;

		/// <summary>
		/// Icon ID searched for by Run; only the constructor sets it.
		/// </summary>
		private readonly int _curtainID;

		private ActionActivator _actionActivator;

		private MusketeerComponent _musketeerComponent;
		private FooterComponent _footerComponent;
		private BaseReelsGame _reelsGame;

		/// <summary>
		/// Pending curtain-up animation, created along with the curtain-down one. UpCurtain starts
		/// and clears it, and RemoveMusketeer drops it.
		/// </summary>
		private AbstractIntervalAction _curtainUpAction;

		private const int CURTAIN_DELAY = 1000;

		public Slot65CurtainComponent(MusketeerComponent musketeerComponent, FooterComponent footerComponent, int curtainID)
		{
			_curtainID = curtainID;
			_musketeerComponent = musketeerComponent;
			_footerComponent = footerComponent;
		}

		public MusketeerType GetMusketeerType()
		{
			return MusketeerType.Aramis;
		}

		public override void Load(LoadContext context)
		{
			base.Load(context);

			if (context != null)
			{
				_gameScene = context.GameScene;
				_reelsGame = context.ReelsGame;
				_responseWrapper = context.ResponseWrapper;
			}
		}

		public override void OnGameSceneLoaded(SceneObject scene)
		{
			MachineEnvironment.EventAggregator.AddListener(this);

			_musketeerHolder = scene.FindById<SceneObject>(Slot65.MusketeerHelper.MUSKETEER_HOLDER_NAME);
			_curtainHolder = scene.FindById<SceneObject>(Slot65.MusketeerHelper.CURTAIN_HOLDER_NAME);
		}

		public override void Unload(LoadContext context)
		{
			base.Unload(context);

			MachineEnvironment.EventAggregator.RemoveListener(this);

			if (_reelsGame != null && _reelsGame.GameLogic != null)
			{
				_reelsGame.GameLogic.MakeRequest.Entering -= UpCurtain;
			}

			_gameScene = null;
			_responseWrapper = null;

			_musketeerHolder = null;
			_curtainHolder = null;

			_actionActivator = null;
			_musketeerComponent = null;
			_reelsGame = null;
		}

		public override void Initialize()
		{
			base.Initialize();

			// Hooked to the start of each spin request, so the curtain lowered on the previous
			// spin goes back up.
			_reelsGame.GameLogic.MakeRequest.Entering += UpCurtain;
		}

		public override void Subscribe()
		{
			base.Subscribe();
			_reelsGame.IsGiftFreeSpinsGained += ReelsGameOnIsGiftFreeSpinsGained;
		}

		public override void Unsubscribe()
		{
			base.Unsubscribe();
			if (_reelsGame != null)
			{
				_reelsGame.IsGiftFreeSpinsGained -= ReelsGameOnIsGiftFreeSpinsGained;
			}
		}

		private void ReelsGameOnIsGiftFreeSpinsGained(FreeSpins.IsGiftFreeSpins e)
		{
			if (e.IsGiftSpins)
			{
				RemoveMusketeer();
			}
		}

		public void Handle(FreeSpins.End e)
		{
			RemoveMusketeer();
		}

		/// <summary>
		/// One activator is reused and only its action is swapped, so each new action is started
		/// through the same activator as the previous one.
		/// </summary>
		private ActionActivator GetActionActivator(AbstractAction action)
		{
			if (_actionActivator == null)
			{
				_actionActivator = new ActionActivator(_gameScene.Game, action);
			}
			else
			{
				_actionActivator.Action = action;
			}

			return _actionActivator;
		}

		/// <summary>
		/// Returns the common position only when every inner list holds the ID at the same index.
		/// For example, [9,14,8] and [11,14,10] give 1, while [9,14,8] and [14,9,8] give -1. An
		/// empty grid, or an ID missing from all lists, yields -1.
		/// </summary>
		private int GetCurtainReelIndex(List<List<int>> viewReels)
		{
			var index = -1;
			for (var i = 0; i < viewReels.Count; i++)
			{
				if (i == 0)
				{
					index = viewReels[i].FindIndex(x => x == _curtainID);
				}
				else
				{
					if (index != viewReels[i].FindIndex(x => x == _curtainID))
					{
						return -1;
					}
				}
			}

			return index;
		}

		private SceneObject GetCurtain(int reelNum)
		{
			if (_curtainHolder == null || _curtainHolder.Components.All.Count == 0)
			{
				return null;
			}

			var sceneObject = _curtainHolder.Components.All[0] as SceneObject;
			if (sceneObject == null)
			{
				return null;
			}

			// Curtains are child objects named by reel number, such as reel_2 for index 2.
			return sceneObject.FindById<SceneObject>((FastString)("reel_" + reelNum));
		}

		private void UpCurtain()
		{
			if (_curtainUpAction == null)
			{
				return;
			}

			GetActionActivator(_curtainUpAction).Start();
			// Cleared so that one curtain-up plays for each curtain-down.
			_curtainUpAction = null;
		}

		private AbstractIntervalAction GetCurtainAction(int reelNum, FastString stateName)
		{
			var curtain = GetCurtain(reelNum);
			if (curtain == null || curtain.StateMachine == null)
			{
				return new EmptyAction();
			}

			var state = curtain.StateMachine.FindStateById(stateName);
			if (state != null)
			{
				return state.EnterAction;
			}

			return new EmptyAction();
		}

		/// <summary>
		/// Builds two branches that run together: a CURTAIN_DELAY wait followed by curtain down,
		/// and the musketeer's anim state followed by its show state. The curtain-up action is
		/// stored for UpCurtain rather than returned.
		/// </summary>
		private AbstractIntervalAction CreateAnimationActions(int reelNum)
		{
			var parallel = new List<AbstractIntervalAction>();
			var sequence = new List<AbstractIntervalAction>();

			var emptyAction = new TimedAction(new EmptyAction(), CURTAIN_DELAY);
			sequence.Add(emptyAction);
			sequence.Add(GetCurtainAction(reelNum, Slot65.MusketeerHelper.CURTAIN_DOWN_STATE_NAME));
			parallel.Add(new SequenceAction(sequence));

			sequence.Clear();
			sequence.Add(Slot65.MusketeerHelper.GetMusketeerAnim(_musketeerHolder, Slot65.MusketeerHelper.ANIM_STATE_NAME));
			sequence.Add(Slot65.MusketeerHelper.GetMusketeerAnim(_musketeerHolder, Slot65.MusketeerHelper.SHOW_STATE_NAME));
			parallel.Add(new SequenceAction(sequence));

			_curtainUpAction = GetCurtainAction(reelNum, Slot65.MusketeerHelper.CURTAIN_UP_STATE_NAME);

			return new ParallelAction(parallel);
		}

		public void Run(Awaiter<bool> awaiter = null)
		{
			if (_responseWrapper == null)
			{
				return;
			}

			// Falls back to the last spin result of the game response when no spin result is set.
			var viewReels = (_responseWrapper.SpinResult != null ? _responseWrapper.SpinResult : _responseWrapper.GameResponse.lastSpinResult).viewReels;

			var reelNum = GetCurtainReelIndex(viewReels);
			if (reelNum < 0)
			{
				return;
			}

			_footerComponent.Footer.ToBusySpin();

			// The awaiter stays referenced until the animation's Done fires once and is then
			// released, so whoever waits on it continues only after the curtain has fallen.
			awaiter.AddRef();

			var action = CreateAnimationActions(reelNum);
			GetActionActivator(action).Start();

			Utils.SubscribeFireOnceEvent(s => action.Done += s, s => action.Done -= s,
				() =>
				{
					awaiter.Release();
				});
		}

		private void RemoveMusketeer()
		{
			// Acts only while Aramis is the current musketeer, so the objects of other modes are
			// left alone.
			if (_musketeerComponent.CurrentMusketeer == GetMusketeerType())
			{
				_curtainUpAction = null;

				if (_actionActivator != null)
				{
					_actionActivator.Stop();
					_actionActivator = null;
				}
				
				if (_musketeerHolder != null)
				{
					_musketeerHolder.RemoveAllChildren(ComponentRemoveMode.Full);
				}
				if (_curtainHolder != null)
				{
					_curtainHolder.RemoveAllChildren(ComponentRemoveMode.Full);
				}
				
				_musketeerComponent.OnMusketeerRemoved(GetMusketeerType());
			}
		}
	}
}
