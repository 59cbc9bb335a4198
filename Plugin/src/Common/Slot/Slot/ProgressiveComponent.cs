/*
 * Keeps a progress bar toward a bonus mini-game in step with the server's spin results. On each
 * run it reads the progressive state from the latest spin result. It spawns one flying item over
 * each special icon on the visible reels, flies the items to the bar's end point, then advances
 * the bar by one step per item. When the bar fills, the step sequence pauses and the attached
 * ProgressiveGameComponent is started. The game's end resets the counter, resumes the sequence and
 * resumes autospins. Load, Initialize and OnSlotStarted must run in that order before Run, because
 * each relies on objects the earlier step fetched.
 */
using System;
using System.Collections.Generic;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Scene;
using Evtero.SceneV2;
using Evtero.SceneV2.Resource;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.Events;
using ReelsEngine;
using ReelsEngine.BaseGame;
using Slots.Common;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Slot.Slot
{
	public abstract class ProgressiveComponent : EnvironmentComponent, IListener<ReelsEngine.EventArgs.FreeSpins.Start>, IListener<ReelsEngine.EventArgs.FreeSpins.End>, IRunnerComponent
	{
		protected SceneBuilder _sceneBuilder;

		protected IReelsConfig _reelConfig;

		protected ProgressiveReelsGame _reelsGame;

		protected IContentManager _contentManager;

		protected Game _game;

		protected IProgressiveNameConvention _nameConvention;

		protected string _flyObjSceneName;

		protected GraphicsSlotGame<BaseReelsGame> _gameScene;

		protected SceneObject _iconRendererObject;

		protected SceneObject _progressHolder;

		protected TextSceneObject _progressSizeTxt;

		protected TextSceneObject _currentProgressTxt;

		protected TextSceneObject _prizeCoinsTxt;

		protected SceneObject _promotionObj;

		protected SceneObject _progressBar;

		protected SceneObject _targetPos;

		protected SceneObject _spinFeedback;

		protected SceneResource _flyingItemRes;

		protected bool _isInitialized;

		protected double _winCoins;

		protected readonly int _specialIconId;

		protected readonly int _prizesQuantity;

		protected ActionActivator _flyingObjActivator;

		protected ActionActivator _progressMovementActivator;

		protected ProgressiveGameComponent _progressiveGameComponent;

		protected ResponseWrapper _responseWrapper;

		protected bool _isEnabled = true;

		protected List<SceneObject> _flyingObjects = new List<SceneObject>();

		/// <summary>
		/// -1 means no spin result has been parsed yet; these three counters are overwritten by the
		/// server state in ParseProgressState.
		/// </summary>
		protected int _currentProgress = -1;

		protected int _prevProgress = -1;

		protected int _progressSize = -1;

		protected readonly int MINIGAME_ID = 2;

		protected readonly int INCREASE_PROGRESS_TIME = 400;

		protected readonly string ENABLE_PROGRESS_STATE = "on";

		protected readonly string DISABLE_PROGRESS_STATE = "off";

		protected virtual int FLYING_TIME
		{
			get
			{
				return 1600;
			}
		}

		/// <summary>
		/// How many steps before the bar is full the mini-game gets PrepareToShow; with size 10 and
		/// the default 2, preparation starts at progress 8.
		/// </summary>
		protected virtual int DELTA_FOR_PREPARE_BONUS
		{
			get
			{
				return 2;
			}
		}

		/// <summary>
		/// True when this spin fills the bar, or when the counter wrapped past the end (for example
		/// previous 9, current 2 with size 10), meaning the bonus threshold was crossed.
		/// </summary>
		protected bool IsProgressiveGameOnSpin
		{
			get
			{
				return _currentProgress == _progressSize || _prevProgress > _currentProgress;
			}
		}

		public ProgressiveComponent(IProgressiveNameConvention nameConvention, string flyingObjScneName, int specialIconId, int prizesQuantity)
			: base()
		{
			_prizesQuantity = prizesQuantity;
			_specialIconId = specialIconId;
			_nameConvention = nameConvention;
			_flyObjSceneName = flyingObjScneName;
		}

		public override void ProcessEnvironment(MachineEnvironment environment)
		{
			_reelConfig = environment.ReelEngine.ReelConfig;
			_iconRendererObject = (SceneObject)environment.IconRenderObject;
		}

		public override void Load(LoadContext context)
		{
			base.Load(context);
			// Registers for the free-spins start and end messages, which hide and show the
			// progress holder.
			MachineEnvironment.EventAggregator.AddListener(this);
			_reelsGame = context.ReelsGame as ProgressiveReelsGame;
			_responseWrapper = context.ResponseWrapper;
			_game = context.Game;
			_gameScene = context.GameScene as GraphicsSlotGame<BaseReelsGame>;
			_sceneBuilder = context.SceneBuilder;
			_contentManager = context.ContentManager;
			_flyingItemRes = _contentManager.Load<SceneResource>(_flyObjSceneName);
		}

		public override void Initialize()
		{
			base.Initialize();
			_progressHolder = _gameScene.FindById<SceneObject>(_nameConvention.ProgressHolder);
			_targetPos = _gameScene.FindById<SceneObject>(_nameConvention.EndProgress);
			_progressSizeTxt = _gameScene.FindById<TextSceneObject>(_nameConvention.ProgressSize);
			_currentProgressTxt = _gameScene.FindById<TextSceneObject>(_nameConvention.CurrentProgress);
			_prizeCoinsTxt = _gameScene.FindById<TextSceneObject>(_nameConvention.PrizeCoins);
			_promotionObj = _gameScene.FindById<SceneObject>(_nameConvention.PromotionObject);
			_spinFeedback = _gameScene.FindById<SceneObject>(_nameConvention.SpinFeedBack);
			_progressBar = _gameScene.FindById<SceneObject>(_nameConvention.ProgressBar);
			// Ties the component to the spin cycle: a new request clears the previous flight, and
			// the reels stopping checks whether the bonus will fire.
			_reelsGame.GameLogic.MakeRequest.Entering += OnSpin;
			_reelsGame.GameLogic.Stopping.Exited += StoppingSpin;
		}

		private async void OnExtraWinGained(Awaiter awaiter, ExtraWinType extraWin, LevelChangedEventArgs args)
		{
			await awaiter;
			Run();
		}

		public override void OnSlotStarted()
		{
			// A restored session may have no current spin result, so the last result from the game
			// response is used instead.
			SpinResult spinResult = _responseWrapper.SpinResult != null ? _responseWrapper.SpinResult : _responseWrapper.GameResponse.lastSpinResult;
			ParseProgressState(spinResult);
			_isInitialized = true;
			// Resumes a mini-game that was already pending when the slot opened, with a scatter
			// result carrying the progressive mini-game id.
			if (_progressiveGameComponent != null && spinResult.scatter && spinResult.minigameId == MINIGAME_ID)
			{
				_progressiveGameComponent.Start(_winCoins);
			}
		}

		protected void StoppingSpin()
		{
			// Pausing autospins here holds play until OnGameEnded releases it after the mini-game
			// closes.
			if (IsProgressiveGameOnSpin)
			{
				MachineEnvironment.EventAggregator.SendMessageAsync(new SlotEvents.InternalAnimation { Started = true });
				_reelsGame.SetPauseAutospins(true);
			}
		}

		public override void Unload(LoadContext context)
		{
			// Nothing was subscribed if OnSlotStarted never ran, so there is nothing to undo.
			if (!_isInitialized)
			{
				return;
			}
			MachineEnvironment.EventAggregator.RemoveListener(this);
			if (_progressiveGameComponent != null)
			{
				_progressiveGameComponent.OnGameEnded -= OnGameEnded;
			}
			if (_gameScene != null)
			{
				_gameScene.ExtraWinGained -= OnExtraWinGained;
			}
			if (_reelsGame != null && _reelsGame.GameLogic != null)
			{
				_reelsGame.GameLogic.MakeRequest.Entering -= OnSpin;
				_reelsGame.GameLogic.Stopping.Exited -= StoppingSpin;
			}
			// Walking backwards keeps indexes valid while items are removed; leftover items are
			// detached, not disposed.
			for (int i = _flyingObjects.Count - 1; i >= 0; i--)
			{
				SceneObject flyingObject = _flyingObjects[i];
				_flyingObjects.RemoveAt(i);
				_gameScene.RemoveChild(flyingObject, ComponentRemoveMode.Detach);
			}
			if (_flyingObjActivator != null)
			{
				_flyingObjActivator.Stop();
			}
			if (_progressMovementActivator != null)
			{
				_progressMovementActivator.Stop();
			}
			_flyingItemRes = null;
			base.Unload(context);
		}

		protected virtual void ParseProgressState(SpinResult spinRes)
		{
			if (spinRes == null || spinRes.progressiveStates == null)
			{
				return;
			}
			// Only the first progressive state in the result is read.
			ProgressiveState state = spinRes.progressiveStates[0];
			if (_isEnabled != state.isActive)
			{
				_isEnabled = state.isActive;
				if (_progressHolder != null)
				{
					_progressHolder.PostStateMachineEventAsync(_isEnabled ? ENABLE_PROGRESS_STATE : DISABLE_PROGRESS_STATE);
				}
			}
			// Keeps the previous value so CreateProgressMovementAction can animate from it and
			// IsProgressiveGameOnSpin can spot a wrap.
			_prevProgress = _currentProgress;
			_currentProgress = state.currentProgress;
			_progressSize = state.progressiveSize;
			_winCoins = spinRes.minigamePoolSize;
			if (_progressSizeTxt != null)
			{
				_progressSizeTxt.Text = state.progressiveSize.ToString();
			}
			if (_prizeCoinsTxt != null)
			{
				_prizeCoinsTxt.Text = FormatNumberString(state.coinsPrizePool);
			}
			// Before initialization the bar jumps straight to the current value; afterwards it
			// only moves through the flight and step animations.
			if (!_isInitialized)
			{
				UpdateProgress(state.currentProgress / (float)state.progressiveSize);
				if (_currentProgressTxt != null)
				{
					_currentProgressTxt.Text = _currentProgress.ToString();
				}
			}
			// Preparation happens once per approach: ProgressiveGameComponent.Show sets IsPrepared
			// back to false.
			if (_currentProgress + DELTA_FOR_PREPARE_BONUS >= _progressSize && _progressiveGameComponent != null && !_progressiveGameComponent.IsPrepared)
			{
				_progressiveGameComponent.PrepareToShow();
			}
		}

		/// <summary>
		/// Shortens a coin amount with a B, M or K suffix rounded to two decimals, using the
		/// current culture's number format. For example, 123456789 becomes "123.46M" (with a dot
		/// separator), which is longer than 6 characters, so the character at index 5 is dropped,
		/// giving "123.4M". Amounts of 1000 or less are printed unchanged.
		/// </summary>
		protected string FormatNumberString(double number)
		{
			string result = string.Empty;
			if (number > 1e9)
			{
				result = string.Format("{0}B", Math.Round(number / 1e9, 2));
			}
			else if (number > 1e6)
			{
				result = string.Format("{0}M", Math.Round(number / 1e6, 2));
			}
			else if (number > 1000d)
			{
				result = string.Format("{0}K", Math.Round(number / 1000d, 2));
			}
			else
			{
				result = number.ToString();
			}
			if (result.Length > 6)
			{
				result = result.Remove(5, 1);
			}
			return result;
		}

		protected virtual void OnSpin()
		{
			if (_spinFeedback != null)
			{
				_spinFeedback.PostStateMachineEventAsync(_nameConvention.SpinFeedBackState);
			}
			if (_flyingObjActivator != null)
			{
				// Ends a flight still running from the previous spin when a new request begins.
				_flyingObjActivator.Action.End();
			}
		}

		/// <summary>
		/// Parses the latest result, builds flying items for the special icons, then starts them in
		/// parallel; delivery of all items triggers the bar animation in OnFlyingObjectsDelivered.
		/// If no special icon is visible, only the state is parsed.
		/// </summary>
		public virtual void Run(Awaiter<bool> awaiter = null)
		{
			SpinResult spinResult = _responseWrapper.SpinResult != null ? _responseWrapper.SpinResult : _responseWrapper.GameResponse.lastSpinResult;
			ParseProgressState(spinResult);
			FindSpecialIcons(spinResult.viewReels);
			if (_flyingObjects.Count != 0)
			{
				List<AbstractIntervalAction> flyingActions = new List<AbstractIntervalAction>();
				for (int i = 0; i < _flyingObjects.Count; i++)
				{
					SceneObject flyingObj = _flyingObjects[i];
					_flyingObjects[i].Visible = true;
					_flyingObjects[i].PostStateMachineEventAsync(_nameConvention.FlyingObjState);
					AbstractIntervalAction moveAction = new MoveToObject(_flyingObjects[i], _targetPos)
						.WithInterpolateFunction((from, to, t) => from + (to - from) * t)
						.WithDuration(FLYING_TIME);
					// Each item removes and disposes itself when it arrives, so the list empties
					// as the flight completes.
					moveAction.Done += () =>
					{
						flyingObj.Visible = false;
						_flyingObjects.Remove(flyingObj);
						_gameScene.RemoveChild(flyingObj, ComponentRemoveMode.Dispose);
					};
					flyingActions.Add(moveAction);
				}
				// The step sequence is built now, from _prevProgress and the item count, but it
				// only starts after every item has landed.
				_progressMovementActivator = new ActionActivator(_game, CreateProgressMovementAction(flyingActions.Count));
				_flyingObjActivator = new ActionActivator(_game, new ParallelAction(flyingActions));
				_flyingObjActivator.Start();
				_flyingObjActivator.Action.Done += OnFlyingObjectsDelivered;
			}
		}

		/// <summary>
		/// Unhooks and clears the flight activator, shows the new counter value, then starts the
		/// bar steps.
		/// </summary>
		protected virtual void OnFlyingObjectsDelivered()
		{
			_flyingObjActivator.Action.Done -= OnFlyingObjectsDelivered;
			_flyingObjActivator = null;
			if (_currentProgressTxt != null)
			{
				_currentProgressTxt.Text = _currentProgress.ToString();
			}
			_progressMovementActivator.Start();
		}

		/// <summary>
		/// Builds one bar step per delivered item, starting at _prevProgress. With size 10,
		/// previous 8 and 3 items, the steps are 8 to 9, 9 to 10 (which ends in OnReachProgressEnd)
		/// and 10 to 1.
		/// </summary>
		protected AbstractIntervalAction CreateProgressMovementAction(int count)
		{
			List<AbstractIntervalAction> actions = new List<AbstractIntervalAction>();
			int progress = _prevProgress;
			for (int i = 0; i < count; i++)
			{
				float from = progress / (float)_progressSize;
				// Counting past the bar size wraps to 1.
				int next = progress + 1 > _progressSize ? 1 : progress + 1;
				float to = next / (float)_progressSize;
				InterpolateAction<float> action = new InterpolateAction<float>()
					.WithParameters(next < progress ? 0 : INCREASE_PROGRESS_TIME, from, to, MathHelper.LinearInterpolation)
					.WithTimeFunction(Evtero.Tweeners.Quad.EaseIn);
				action.ValueChange += UpdateProgress;
				if (_promotionObj != null)
				{
					action.Beginning += () =>
					{
						_promotionObj.PostStateMachineEventAsync(_nameConvention.PromotionStateReset);
						_promotionObj.PostStateMachineEventAsync(_nameConvention.PromotionState);
					};
				}
				// The step that fills the bar pauses the sequence and starts the mini-game; any
				// later steps run after OnGameEnded resumes it.
				if (next == _progressSize)
				{
					action.Done += OnReachProgressEnd;
				}
				actions.Add(action);
				progress = next;
			}
			return new SequenceAction(actions);
		}

		protected virtual void SpecialIconFound(int i, int j)
		{
			if (_sceneBuilder != null && _flyingItemRes != null)
			{
				SceneObject flyingObject = _sceneBuilder.BuildSceneObject<SceneObject>("root", _flyingItemRes);
				if (flyingObject != null)
				{
					_gameScene.AddChild(flyingObject);
					// Places the item at the centre of its reel cell: the outer index i selects
					// the row offset and the inner index j the column offset. With a 100 by 120
					// symbol, cell (1, 2) sits at (250, 180) from the icon renderer.
					flyingObject.Model.Position = _gameScene.TransformWorldToLocal(_iconRendererObject.Model.WorldPosition + new Vector2D(_reelConfig.SymbolSize.X * (0.5f + j), _reelConfig.SymbolSize.Y * (0.5f + i)));
					flyingObject.Visible = false;
					_flyingObjects.Add(flyingObject);
				}
			}
		}

		protected virtual void FindSpecialIcons(List<List<int>> viewReels)
		{
			if (viewReels == null)
			{
				return;
			}
			// Items from an earlier run are dropped from the list here; new items start hidden
			// until Run shows them.
			_flyingObjects.Clear();
			for (int i = 0; i < viewReels.Count; i++)
			{
				for (int j = 0; j < viewReels[i].Count; j++)
				{
					if (viewReels[i][j] == _specialIconId)
					{
						SpecialIconFound(i, j);
					}
				}
			}
		}

		/// <summary>
		/// Sets the bar's horizontal scale to the given fraction and then moves the promotion
		/// object onto the end-point marker.
		/// </summary>
		protected virtual void UpdateProgress(float progress)
		{
			if (_progressBar != null)
			{
				_progressBar.Model.Scale = new Vector2D(progress, _progressBar.Model.Scale.Y);
				if (_promotionObj != null)
				{
					SceneObject parent = _promotionObj.Parent as SceneObject;
					if (parent != null && _targetPos != null)
					{
						// Both objects are updated with zero elapsed time before the target's
						// world position is read, so the promotion object follows the marker after
						// the rescale.
						parent.Update(GameTime.Zero);
						_targetPos.Update(GameTime.Zero);
						_promotionObj.Model.Position = parent.TransformWorldToLocal(_targetPos.Model.WorldPosition);
					}
				}
			}
		}

		/// <summary>
		/// Pausing keeps any remaining wrap steps from running while the mini-game is open.
		/// </summary>
		protected virtual void OnReachProgressEnd()
		{
			if (_progressMovementActivator != null)
			{
				_progressMovementActivator.Pause = true;
			}
			if (_progressiveGameComponent != null)
			{
				_progressiveGameComponent.Start(_winCoins);
			}
		}

		protected void ResetProgressive()
		{
			// A full bar restarts from zero; a counter that already wrapped is kept.
			if (_currentProgress == _progressSize)
			{
				_currentProgress = 0;
			}
			if (_currentProgressTxt != null)
			{
				_currentProgressTxt.Text = _currentProgress.ToString();
			}
			UpdateProgress(_currentProgress / (float)_progressSize);
			if (_prizeCoinsTxt != null)
			{
				_prizeCoinsTxt.Text = "0";
			}
		}

		/// <summary>
		/// Callback for the mini-game's end: resets the display, resumes any paused bar steps and
		/// releases the autospins paused in StoppingSpin.
		/// </summary>
		protected virtual void OnGameEnded()
		{
			ResetProgressive();
			if (_progressMovementActivator != null)
			{
				_progressMovementActivator.Pause = false;
			}
			_reelsGame.SetPauseAutospins(false);
		}

		public virtual void Handle(ReelsEngine.EventArgs.FreeSpins.Start message)
		{
			if (_progressHolder != null)
			{
				_progressHolder.PostStateMachineEventAsync(DISABLE_PROGRESS_STATE);
			}
		}

		public virtual void Handle(ReelsEngine.EventArgs.FreeSpins.End message)
		{
			if (_progressHolder != null)
			{
				_progressHolder.PostStateMachineEventAsync(ENABLE_PROGRESS_STATE);
			}
		}

		public override void Dispose()
		{
			if (_progressiveGameComponent != null)
			{
				_progressiveGameComponent.Dispose();
			}
			_progressHolder = null;
			_targetPos = null;
			_progressSizeTxt = null;
			_currentProgressTxt = null;
			_prizeCoinsTxt = null;
			_promotionObj = null;
			_spinFeedback = null;
			_progressBar = null;
			_flyingObjActivator = null;
			_progressMovementActivator = null;
			base.Dispose();
		}
	}
}
