/*
 * Shows a popup with a level number and closes it with a true result once the enter action of its
 * "animation" state finishes. OnInitialized finds the "animation" and "hide" states in the scene's
 * state machine and hooks ClosePopup to the animation's Done event, and Dispose unhooks it.
 * Callers set the number with Initiliaze and then call StartAnimation, which posts the hide event
 * before the animation event.
 */
using Evtero;
using Evtero.Content;
using Evtero.Events;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;
using Evtero.States;

namespace BrivaRix.Common.Screens.Popups.MysteryGift
{
	[SceneResource("Popups/MysteryGift/sceneNotification.object", ScreenConstructor.SharedCM)]
	public class MysteryBoxNotification : Popup<bool>
	{
		private State _stateAnimation;
		private State _stateHide;

		protected TextSceneObject _levelText;

		public MysteryBoxNotification() : base("Popups/MysteryGift", "sceneNotification.object") { }

		public MysteryBoxNotification(IContentManager contentManager) : base(contentManager, "sceneNotification.object") { }

		protected override void OnInitialized()
		{
			base.OnInitialized();
			_stateAnimation = _sceneObject.StateMachine.FindStateById<State>(FastString.Make("animation"));
			_stateHide = _sceneObject.StateMachine.FindStateById<State>(FastString.Make("hide"));
			// The popup closes itself through this handler when the animation's enter action
			// reports Done.
			_stateAnimation.EnterAction.Done += ClosePopup;
		}

		protected override void Dispose(bool disposing)
		{
			// Unhooking keeps the state's Done event from holding a reference to this disposed
			// popup.
			_stateAnimation.EnterAction.Done -= ClosePopup;
			base.Dispose(disposing);
		}

		public void Initiliaze(int level)
		{
			// The level is shown as its plain ToString form, so 7 becomes "7".
			_levelText.Text = level.ToString();
		}

		public void StartAnimation()
		{
			_sceneObject.StateMachine.PostEvent(new ParamEvent<FastString> (_stateHide.Id));
			_sceneObject.StateMachine.PostEvent(new ParamEvent<FastString> (_stateAnimation.Id));
		}

		private void ClosePopup()
		{
			DoClose(true);
		}

		protected override void InitializeComponents()
		{
			// The label is looked up by its "LevelText" id before the base component setup runs.
			_levelText = _sceneObject.FindById<TextSceneObject>(FastString.Make("LevelText"));
			base.InitializeComponents();
		}
	}
}
