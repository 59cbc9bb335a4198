namespace Plugin.Common.Slot.RespinsSlot.Transitions
{
	using Evtero.States;
	using ReelsEngine.BaseGame.GameStateMachine.Events;
	using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
	using ReelsEngine.BaseGame.ReelNetAPI;

	/// <summary>
	/// After the reels stop, a spin that starts respins leads to the beginning of respins.
	/// </summary>
	internal class StopToBeginRespins<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
	{
		public StopToBeginRespins(AbstractState targetState, ResponseHolder<TResponse> responseHolder)
			: base(targetState, responseHolder)
		{
		}

		protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
		{
			return re.Response.ReSpinCount > 0 && (PreviousResponse == null || PreviousResponse.ReSpinCount == 0);
		}
	}
}
