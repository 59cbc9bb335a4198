/*
 * Drives the scene object with id "multiplier" by posting named state events when a free-fall game
 * state machine changes state. Load keeps the scene, reels game and response wrapper, and
 * Initialize uses them, so Load must run first. Initialize finds the multiplier object, gives it
 * the free-spin look if the last spin left paid free spins, and subscribes the handlers that
 * Unsubscribe later removes. After a winning respin, a stop or the next free-spin request resets
 * the object to a "to_0" state. A scatter switches it to the free-spin look, and a respin moves it
 * to "to_" plus the progress of the first active progressive state, with "_fs" added for paid free
 * spins.
 */
using System.Collections;
using Evtero;
using Evtero.Events;
using Evtero.Scene;
using Plugin.Common.Slot.Slot;
using Plugin.Common.Slot.Slot.Slot57;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;
using Plugin.VideoSlot;
using Evtero.Actions;

namespace Plugin.Common.Slot.Components
{
	internal class SimpleMultiplierComponent : SlotComponent
	{
		protected SceneObject _multiplierScene;
		private SceneObject _scene;
		private BaseReelsGame _reelsGame;
		private FreeFallGameStateMachine<SpinResponse> _gameStateMachine;
		private ResponseWrapper _responseWrapper;

		public override void Load(LoadContext context)
		{
			base.Load(context);
			_responseWrapper = context.ResponseWrapper;
			_scene = context.Scene;
			_reelsGame = context.ReelsGame;
		}

		public override void Unload(LoadContext context)
		{
			base.Unload(context);
			_multiplierScene = null;
			_scene = null;
			_reelsGame = null;
		}

		public override void Initialize()
		{
			_multiplierScene = _scene.FindById<SceneObject>("multiplier");

			SpinResult response = _responseWrapper.GameResponse.lastSpinResult;

			// This posts only when the last spin left free spins that are not all gift spins. For
			// example, freeSpins 5 with giftFreeSpins 5 posts nothing, while freeSpins 5 with
			// giftFreeSpins 0 posts "default_fs".
			if (response.freeSpins > 0 && response.freeSpins != response.giftFreeSpins)
			{
				_multiplierScene.StateMachine.PostEvent(new ParamEvent<FastString>("default_fs"));
			}

			// The state machine comes from the reels game set in Load. Unsubscribe checks it for
			// null in case Initialize never ran.
			_gameStateMachine = _reelsGame.GameEnvironment.GetGameStateMachine<FreeFallGameStateMachine<SpinResponse>>();

			// Each of the six subscriptions here has a matching removal in Unsubscribe, so a new
			// one must also be removed there.
			_gameStateMachine.RegularSpinToIdle.Triggered += OnStopToRegularSpin;
			_gameStateMachine.StopToGiftSpin.Triggered += OnStopToGiftSpin;
			_gameStateMachine.FreeSpinToMakeRequest.Triggered += OnFreeSpinToMakeRequest;
			_gameStateMachine.Respin.ParamedExited += OnRespin;
			_gameStateMachine.Scatter.ParamedExited += OnScatter;
			_gameStateMachine.BeginGiftSpins.ParamedEntering += OnGiftSpins;
		}

		private void OnStopToGiftSpin(Event obj)
		{
			// A stop into gift spins uses the same reset as a regular stop, which posts "to_0"
			// with no free-spin suffix.
			OnStopToRegularSpin(obj);
		}

		private void OnGiftSpins(SpinResponse current, SpinResponse previous)
		{
			_multiplierScene.StateMachine.PostEvent(new ParamEvent<FastString>("default"));
		}

		public override void Unsubscribe()
		{
			base.Unsubscribe();

			if (_gameStateMachine != null)
			{
				_gameStateMachine.RegularSpinToIdle.Triggered -= OnStopToRegularSpin;
				_gameStateMachine.FreeSpinToMakeRequest.Triggered -= OnFreeSpinToMakeRequest;
				_gameStateMachine.StopToGiftSpin.Triggered -= OnStopToGiftSpin;
				_gameStateMachine.Respin.ParamedExited -= OnRespin;
				_gameStateMachine.Scatter.ParamedExited -= OnScatter;
				_gameStateMachine.BeginGiftSpins.ParamedEntering -= OnGiftSpins;
			}
		}

		private void OnScatter(SpinResponse current, SpinResponse previous)
		{
			_multiplierScene.StateMachine.PostEvent(new ParamEvent<FastString>("to_fs"));
		}

		private void OnRespin(SpinResponse current, SpinResponse previous)
		{
			// The multiplier level is read from the previous response passed when the Respin state
			// exits, not from the current one.
			SwitchMultiplier(previous);
		}

		private void OnFreeSpinToMakeRequest(Event obj)
		{
			// The reset happens only when the last respin response had at least one win line. Gift
			// free spins reset to "to_0" and paid ones to "to_0_fs".
			if (_gameStateMachine.Respin.PreviousResponse != null && _gameStateMachine.Respin.PreviousResponse.WinLines.Count > 0)
			{
				_multiplierScene.StateMachine.PostEvent(_gameStateMachine.Respin.PreviousResponse.FreeSpins.IsGift ?
					new ParamEvent<FastString>("to_0") :
					new ParamEvent<FastString>("to_0_fs"));
			}

		}

		private void OnStopToRegularSpin(Event obj)
		{
			if (_gameStateMachine.Respin.PreviousResponse != null && _gameStateMachine.Respin.PreviousResponse.WinLines.Count > 0)
			{
				_multiplierScene.StateMachine.PostEvent(new ParamEvent<FastString>("to_0"));
			}
		}

		private void SwitchMultiplier(SpinResponse response)
		{
			// ProgressiveStates is a non-generic IList, so the foreach below casts each item to
			// ProgressiveState.
			IList progressiveStates = response.ProgressiveStates;
			if (progressiveStates == null)
				return;

			foreach (ProgressiveState progressState in progressiveStates)
			{
				// A state counts as active if either flag is set. Only the first active state is
				// used, and the method then returns.
				if (!progressState.active && !progressState.isActive)
					continue;

				// For example, currentProgress 3 during paid free spins posts "to_3_fs", while the
				// base game or gift spins post "to_3".
				var suffix = (response.FreeSpins.Count > 0 && !response.FreeSpins.IsGift ? "_fs" : "");
				_multiplierScene.StateMachine.PostEvent(new ParamEvent<FastString>("to_" + progressState.currentProgress + suffix));
				return;
			}
		}
	}
}
