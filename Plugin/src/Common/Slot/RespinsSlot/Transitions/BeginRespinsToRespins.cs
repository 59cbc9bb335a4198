namespace Plugin.Common.Slot.RespinsSlot.Transitions
{
	using Evtero.States;
	using ReelsEngine.BaseGame.GameStateMachine.Events;
	using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
	using ReelsEngine.BaseGame.ReelNetAPI;

	/// <summary>
	/// Respins follow their beginning on any response, and the first respin is spun at once.
	/// </summary>
	internal class BeginRespinsToRespins<TResponse> : RepostResponseTransition<TResponse> where TResponse : SpinResponse
	{
		public BeginRespinsToRespins(AbstractState targetState, ResponseHolder<TResponse> responseHolder)
			: base(targetState, responseHolder)
		{
		}

		protected override void RepostEvent()
		{
			StateMachine.PostEvent(new SpinEvent());
		}

		protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
		{
			return true;
		}
	}
}
