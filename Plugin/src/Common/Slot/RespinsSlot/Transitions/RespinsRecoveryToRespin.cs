/*
 * Leaves respins recovery and posts a SpinEvent, which RespinsToMakeRequest accepts in order to
 * request the next respin.
 */
namespace Plugin.Common.Slot.RespinsSlot.Transitions
{
	using Evtero.States;
	using ReelsEngine.BaseGame.GameStateMachine.Events;
	using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
	using ReelsEngine.BaseGame.ReelNetAPI;

	/// <summary>
	/// Recovered respins go on with the next respin at once.
	/// </summary>
	internal class RespinsRecoveryToRespin<TResponse> : RepostResponseTransition<TResponse> where TResponse : SpinResponse
	{
		public RespinsRecoveryToRespin(AbstractState targetState, ResponseHolder<TResponse> responseHolder)
			: base(targetState, responseHolder)
		{
		}

		protected override void RepostEvent()
		{
			// Without this event no respin request follows, because RespinsToMakeRequest fires
			// only on a SpinEvent.
			StateMachine.PostEvent(new SpinEvent());
		}

		protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
		{
			// Any response is accepted; every transition into recovery shown here already requires
			// ReSpinCount above zero.
			return true;
		}
	}
}
