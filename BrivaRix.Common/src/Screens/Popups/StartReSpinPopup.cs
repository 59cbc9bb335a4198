/*
 * Shows the re-spin start popup. Init picks the "respins" state once currentReSpins has reached
 * maxReSpinAmount and "last_respin" otherwise, writes the count into the optional text and posts
 * the state. In the "respins" case the popup closes after the start button and an optional "hide"
 * state, or when the state's enter action ends if there is no button. "last_respin" closes when
 * its own enter action ends.
 */
namespace BrivaRix.Common.Screens.Popups {
	using System;
	using Evtero;
	using Evtero.Scene;
	using Evtero.Content;
	using Evtero.States;
	using Evtero.Actions;
	using Evtero.Input;
	using Evtero.Events;

	public class StartReSpinPopup : InnerPopup<bool> {
		#region Fields
		private TextSceneObject _reSpinText;
		private SceneObject _startReSpinBtn;
		#endregion Fields

		#region Events
		/// <summary>
		/// The empty initial handler lets OnShow invoke the event with no subscribers.
		/// </summary>
		public event Action Show = () => {};

		#endregion Events

		#region Behaviors
		public StartReSpinPopup(IContentManager popupContentManager, string scene) : base(popupContentManager, scene) { }

		protected override void InitializeComponents() {
			_reSpinText = _sceneObject.FindById<TextSceneObject>(FastString.Make("respin_text"));
			_startReSpinBtn = _sceneObject.FindById<SceneObject>(FastString.Make("start_button"));
		}

		public override void OnShow() {
			Show.Invoke();
		}

		public void Init(int maxReSpinAmount, long currentReSpins) {
			State currentState;
			// Example: with max 3 and current 3, "respins" is chosen and waits for the start
			// button; with current 1, "last_respin" is chosen and closes by itself.
			if (currentReSpins >= maxReSpinAmount) {
				currentState = _sceneObject.StateMachine.FindStateById<State>((FastString) "respins");

				if (_startReSpinBtn != null) {
					_startReSpinBtn.TouchUp += (SceneObject o, Touch touch, Touch upTouch) => DoCloseThroughHide(false);
				} else {
					currentState.EnterAction.Done += () => DoClose(false);
				}
			} else {
				currentState = _sceneObject.StateMachine.FindStateById<State>((FastString) "last_respin");
				currentState.EnterAction.Done += () => DoClose(false);
			}

			// The text is optional in the scene, so a missing "respin_text" only skips showing the
			// count.
			if (_reSpinText != null) {
				_reSpinText.Text = currentReSpins.ToString();
			}

			// The close hooks are attached before this post because posting starts the state's
			// enter action.
			_sceneObject.StateMachine.PostEvent(new ParamEvent<FastString>(currentState.Id));
		}

		/// <summary>
		/// Runs the "hide" state before closing when the scene defines it; without it the popup
		/// closes immediately.
		/// </summary>
		private void DoCloseThroughHide(bool result) {
			var hideState = _sceneObject.StateMachine.FindStateById<State>((FastString) "hide");
			if (hideState != null) {
				hideState.EnterAction.Done += () => DoClose(false);
				_sceneObject.StateMachine.PostEvent(new ParamEvent<FastString>(hideState.Id));
			} else {
				DoClose(result);
			}
		}
		#endregion Behaviors
	}
}
