namespace Plugin.Common.Slot.RespinsSlot.Transitions
{
	using Evtero.States;
	using ReelsEngine.BaseGame.GameStateMachine.Events;
	using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
	using ReelsEngine.BaseGame.ReelNetAPI;

	/// <summary>
	/// The reels stop on the spin that starts respins: respins are left and none were before.
	/// </summary>
	internal class MakeRequestToStopBeginRespins<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
	{
		public MakeRequestToStopBeginRespins(AbstractState targetState, ResponseHolder<TResponse> responseHolder)
			: base(targetState, responseHolder)
		{
		}

		protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
		{
			return re.Response.ReSpinCount > 0 && (PreviousResponse == null || PreviousResponse.ReSpinCount == 0);
		}
	}
}
