namespace Plugin.Common.Slot.RespinsSlot.Transitions
{
	using Evtero.States;
	using ReelsEngine.BaseGame.GameStateMachine.Events;
	using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
	using ReelsEngine.BaseGame.ReelNetAPI;

	/// <summary>
	/// A game restored in the middle of respins, outside free spins and with no bonus pending.
	/// </summary>
	internal class InitToRespinsRecovery<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
	{
		public InitToRespinsRecovery(AbstractState targetState, ResponseHolder<TResponse> responseHolder)
			: base(targetState, responseHolder)
		{
		}

		protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
		{
			return re.Response.ReSpinCount > 0 && re.Response.FreeSpins.Count == 0 && !re.Response.IsBonus;
		}
	}
}
