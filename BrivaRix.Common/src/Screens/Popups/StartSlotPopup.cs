/*
 * Plays a named intro animation state and closes with true when that state's enter action
 * completes. Init has to run before the popup is shown, because it finds the state and attaches
 * the close. Back navigation is honoured only if Init allowed it.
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

	public class StartSlotPopup : InnerPopup<bool> {
		#region Fields
		private State _animState;
		private bool _isPossibleClose;
		#endregion Fields

		#region Events
		public event Action Show = () => {};
		#endregion Events

		#region Instancing
		public StartSlotPopup(IContentManager sharedContentManager, string scenePath) : base(sharedContentManager, scenePath) { }
		#endregion Instancing

		#region Behaviors
		public void Init(string animName, bool isPossibleClose) {
			_isPossibleClose = isPossibleClose;
			// The found state is used without a null check, so animName must name a state in the
			// scene's state machine.
			_animState = _sceneObject.StateMachine.FindStateById<State>(FastString.Make(animName));

			_animState.EnterAction.Done += () => DoClose(true);
		}

		public override void OnShow() {
			Show.Invoke();
		}

		public override bool OnNavigateBack() {
			// When isPossibleClose is false, back is refused without consulting the base popup.
			return _isPossibleClose && base.OnNavigateBack();
		}
		#endregion Behaviors
	}
}
