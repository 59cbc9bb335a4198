namespace Plugin.Common.Slot.RespinsSlot.Transitions
{
	using Evtero.States;
	using ReelsEngine.BaseGame.GameStateMachine.Events;
	using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
	using ReelsEngine.BaseGame.ReelNetAPI;

	/// <summary>
	/// A bonus won on the spin that starts respins leads to the beginning of respins.
	/// </summary>
	internal class BonusToBeginRespins<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
	{
		public BonusToBeginRespins(AbstractState targetState, ResponseHolder<TResponse> responseHolder)
			: base(targetState, responseHolder)
		{
		}

		protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
		{
			return re.Response.ReSpinCount > 0 && (PreviousResponse == null || PreviousResponse.ReSpinCount == 0);
		}
	}
}
