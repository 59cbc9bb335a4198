/*
 * Shows the free-spins start popup. InitializeComponents caches every count text and the optional
 * start button, then Init picks the "freespins" or "freespins_add" state, writes the count into
 * each text and posts that state. The popup closes with false in one of two ways: when the chosen
 * state's enter action finishes, or, for a first award in a scene with a button, after the tap and
 * an optional "hide" state. Show is raised from OnShow.
 */
namespace BrivaRix.Common.Screens.Popups {
	using System;
	using System.Collections.Generic;
	using Evtero;
	using Evtero.Content;
	using Evtero.Events;
	using Evtero.Input;
	using Evtero.Scene;
	using Evtero.States;
	using Evtero.Actions;

	public class StartFreeSpinsPopup : InnerPopup<bool> {
		#region Fields
		private IEnumerable<TextSceneObject> _freeSpinTexts;
		private SceneObject _startBtn;
		#endregion Fields

		#region Events
		/// <summary>
		/// Starts with an empty handler, so Invoke in OnShow works with no subscribers.
		/// </summary>
		public event Action Show = () => {};

		#endregion Events

		#region Behaviors
		public StartFreeSpinsPopup(IContentManager popupContentManager, string scene) : base(popupContentManager, scene) { }

		protected override void InitializeComponents() {
			// FindAllById gathers every text with this id, so the count can appear in several
			// places in the scene.
			_freeSpinTexts = _sceneObject.FindAllById<TextSceneObject>(FastString.Make(global::Plugin.Common.NameConventions.NameConvention.StartFreeSpinsPopup.FreeSpinsCountText));
			_startBtn = _sceneObject.FindById<SceneObject>(FastString.Make(global::Plugin.Common.NameConventions.NameConvention.StartFreeSpinsPopup.StartButton));
		}

		public override void OnShow() {
			Show.Invoke();
		}

		public void Init(double currentFreeSpins, int prevFreeSpins) {
			State currentState;
			// A prevFreeSpins of zero means a first award. Closing then waits for the start button
			// if the scene has one, and otherwise for the state's enter action.
			if (prevFreeSpins == 0) {
				currentState = _sceneObject.StateMachine.FindStateById<State>((FastString) "freespins");
				if (_startBtn != null) {
					_startBtn.TouchUp += (SceneObject o, Touch touch, Touch upTouch) => DoCloseThroughHide(false);
				} else {
					currentState.EnterAction.Done += () => DoClose(false);
				}
			}
			else {
				// Added spins never wait for input, and the popup closes once the "freespins_add"
				// enter action completes.
				currentState = _sceneObject.StateMachine.FindStateById<State>((FastString)"freespins_add");
				currentState.EnterAction.Done += () => DoClose(false);
			}
				
			var freeSpinCountStr= currentFreeSpins.ToString();
			foreach (var text in _freeSpinTexts) {
				text.Text = freeSpinCountStr;
			}

			// Posting the state id starts the animation whose Done handler was hooked above, so
			// the hooks have to be attached before this call.
			_sceneObject.StateMachine.PostEvent(new ParamEvent<FastString>(currentState.Id));
		}

		/// <summary>
		/// Plays the "hide" state first when the scene has one and closes when it ends; otherwise
		/// it closes at once with result.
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
