namespace Plugin.Common.Slot.RespinsSlot.Transitions
{
	using Evtero.States;
	using ReelsEngine.BaseGame.GameStateMachine.Events;
	using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
	using ReelsEngine.BaseGame.ReelNetAPI;

	/// <summary>
	/// Free spins that begin in the middle of respins recover them, and the next respin is spun at once.
	/// </summary>
	internal class BeginFreeSpinToRespinRecovery<TResponse> : RepostResponseTransition<TResponse> where TResponse : SpinResponse
	{
		public BeginFreeSpinToRespinRecovery(AbstractState targetState, ResponseHolder<TResponse> responseHolder)
			: base(targetState, responseHolder)
		{
		}

		protected override void RepostEvent()
		{
			StateMachine.PostEvent(new SpinEvent());
		}

		protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
		{
			return re.Response.ReSpinCount > 0 && re.Response.FreeSpins.Count > 0;
		}
	}
}
