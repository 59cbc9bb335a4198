/*
 * Spin/stop footer for free-fall games, with no line-button processing. It adds a skip state for
 * the spin button and closes the skip info message only while its show state is active.
 */
using Evtero;
using Evtero.Scene;
using Slots.Common;

namespace Plugin.Common.Slot.Footer
{
	class FreeFallFooter : SpinStopFooter
	{
		public const string SKIP_SHOW_MESSAGE = "skip_show";
		public const string SKIP_HIDE_MESSAGE = "skip_hide";

		public FreeFallFooter(SceneObject footerSceneObject, bool autoSpinEnabled, bool maxBetEnabled, IEventAggregator eventAggregator)
			: base(footerSceneObject, autoSpinEnabled, maxBetEnabled, eventAggregator)
		{
		}

		#region Lines processing

		protected override void ProcessLinesButtons()
		{
			
		}

		#endregion


		public override void ToSkip()
		{
			// Clears the spinning flag and turns the spin button into an enabled skip button.
			_isSpin = false;

			_spinButtonView.ToEnabledSkip();
		}

		public void CloseSkipMessage()
		{
			// Hides the message only when the info object's first active state is the show state.
			// Otherwise no hide event is posted.
			if (_infoSceneObject.StateMachine.ActiveStates.Count > 0 &&
				_infoSceneObject.StateMachine.ActiveStates[0].Id == SKIP_SHOW_MESSAGE)
			{
				_infoSceneObject.StateMachine.PostEvent(new Evtero.Events.ParamEvent<FastString>(SKIP_HIDE_MESSAGE));
					
			}
		}


	}
}
