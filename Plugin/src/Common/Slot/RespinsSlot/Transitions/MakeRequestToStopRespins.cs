/*
 * Chosen after a respin request when respins go on: both the new and the previous response count
 * respins.
 */
namespace Plugin.Common.Slot.RespinsSlot.Transitions
{
	using Evtero.States;
	using ReelsEngine.BaseGame.GameStateMachine.Events;
	using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
	using ReelsEngine.BaseGame.ReelNetAPI;

	/// <summary>
	/// The reels stop on a respin that leaves more respins.
	/// </summary>
	internal class MakeRequestToStopRespins<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
	{
		public MakeRequestToStopRespins(AbstractState targetState, ResponseHolder<TResponse> responseHolder)
			: base(targetState, responseHolder)
		{
		}

		protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
		{
			// Example: previous 2 and current 1 gives true; previous 1 and current 0 goes to
			// MakeRequestToEndRespins, and a missing previous response goes to
			// MakeRequestToStopBeginRespins.
			return re.Response.ReSpinCount > 0 && PreviousResponse != null && PreviousResponse.ReSpinCount > 0;
		}
	}
}
