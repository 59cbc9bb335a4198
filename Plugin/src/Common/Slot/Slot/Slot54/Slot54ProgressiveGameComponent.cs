/*
 * Adds an intro animation in front of the progressive mini-game. PrepareToShow loads the animation
 * scene and attaches it under "animation_holder". It hooks the animation's "Anim" state: entering
 * hides the Sun and Moon objects, and exiting announces the animation's end and calls Show. Start
 * plays that intro only when preparation found the state, and otherwise shows the game directly.
 * OnEnded and Dispose restore or drop the objects and detach the animation.
 */
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Content;
using Evtero.Scene;
using Evtero.States;
using Evtero.SceneV2;
using Evtero.SceneV2.Resource;
using static Plugin.Common.Slot.Events.SlotEvents;
using Slots.Common;
using Slots.Common.Utils;

namespace Plugin.Common.Slot.Slot.Slot54
{
	public class Slot54ProgressiveGameComponent : ProgressiveGameComponent
	{
		private SceneObject _sun;
		private SceneObject _moon;
		private SceneObject _moonSunAnim;
		private bool _introReady;

		public Slot54ProgressiveGameComponent(SceneBuilder sceneBuilder, IContentManager contentManager, SceneObject gameScene, 
			LoadContext.ScatterGameRequestAsync miniGameRequestAsync, int prizesQuantity, IEventAggregator eventAggregator)
			:base(sceneBuilder, contentManager, gameScene, miniGameRequestAsync, prizesQuantity, eventAggregator)
		{
		}

		public override void PrepareToShow()
		{
			// Reset on every preparation, so a failed lookup this time cannot reuse a previous
			// success.
			_introReady = false;
			var moonSunAnimRes = _contentManager.Load<SceneResource>("slot/progressAnim.object");
			if (moonSunAnimRes != null)
			{
				_moonSunAnim = _sceneBuilder.BuildSceneObject<SceneObject>("root", moonSunAnimRes);
			}
			_sun = _gameScene.FindById<SceneObject>("Sun");
			_moon = _gameScene.FindById<SceneObject>("Moon");
			var innerScene = _gameScene.FindById<SceneObject>("animation_holder");
			if (innerScene != null && _moonSunAnim != null)
			{
				innerScene.AddChild(_moonSunAnim);
				var state = _moonSunAnim.StateMachine.FindStateById<State>("Anim");
				if (state != null)
				{
					// Set only when the resource loaded, the holder exists and the "Anim" state
					// exists. Start relies on it to decide whether the Exited handler will call
					// Show.
					_introReady = true;
					state.Entering += () =>
					{
						if(_sun != null)
							_sun.Visible = false;
						if(_moon != null)
							_moon.Visible = false;
					};
					state.Exited += () =>
					{
						// Show is reached through the intro's exit, so the game appears only after
						// the animation finishes.
						_eventAggregator.SendMessageAsync(new InternalAnimation {Started = false});
						Show();
					};
				}
			}
			IsPrepared = true;
		}

		public override void Start(double coins)
		{
			// Coins are stored before either branch, so Show sees them whether it runs now or
			// after the intro.
			_coins = coins;
			if (_moonSunAnim != null && _introReady)
				_moonSunAnim.PostStateMachineEvent("Anim");
			else
				Show();
		}

		protected override void OnEnded()
		{
			// Unsubscribes first so a repeated end notification does not run this cleanup twice.
			_progressiveGame.OnEnded -= OnEnded;
			if (_sun != null)
				_sun.Visible = true;
			if (_moon != null)
				_moon.Visible = true;
			if (_moonSunAnim != null)
			{
				var gameObject = _moonSunAnim.Parent as SceneObject; 
				if (gameObject != null)
				{
					gameObject.RemoveChild(_moonSunAnim);
					// The field is cleared only after a successful detach. The next PrepareToShow
					// builds a fresh animation object either way.
					_moonSunAnim = null;
				}
			}
			base.OnEnded();
		}

		public override void Dispose()
		{
			_sun = null;
			_moon = null;
			if (_moonSunAnim != null)
			{
				var gameObject = _moonSunAnim.Parent as SceneObject; 
				if (gameObject != null)
				{
					gameObject.RemoveChild(_moonSunAnim);
					_moonSunAnim = null;
				}
			}
			base.Dispose();
		}
	}
}
