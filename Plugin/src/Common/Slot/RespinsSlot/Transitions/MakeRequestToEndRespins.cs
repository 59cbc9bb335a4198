namespace Plugin.Common.Slot.RespinsSlot.Transitions
{
	using Evtero.States;
	using ReelsEngine.BaseGame.GameStateMachine.Events;
	using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
	using ReelsEngine.BaseGame.ReelNetAPI;

	/// <summary>
	/// The reels stop on the last respin: none are left after respins before.
	/// </summary>
	internal class MakeRequestToEndRespins<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
	{
		public MakeRequestToEndRespins(AbstractState targetState, ResponseHolder<TResponse> responseHolder)
			: base(targetState, responseHolder)
		{
		}

		protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
		{
			return re.Response.ReSpinCount == 0 && PreviousResponse != null && PreviousResponse.ReSpinCount > 0;
		}
	}
}
