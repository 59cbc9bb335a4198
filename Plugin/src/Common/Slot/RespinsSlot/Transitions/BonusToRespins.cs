namespace Plugin.Common.Slot.RespinsSlot.Transitions
{
	using Evtero.States;
	using ReelsEngine.BaseGame.GameStateMachine.Events;
	using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
	using ReelsEngine.BaseGame.ReelNetAPI;

	/// <summary>
	/// A bonus won on a respin that leaves more respins: the next one is spun at once.
	/// </summary>
	internal class BonusToRespins<TResponse> : RepostResponseTransition<TResponse> where TResponse : SpinResponse
	{
		public BonusToRespins(AbstractState targetState, ResponseHolder<TResponse> responseHolder)
			: base(targetState, responseHolder)
		{
		}

		protected override void RepostEvent()
		{
			StateMachine.PostEvent(new SpinEvent());
		}

		protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
		{
			return re.Response.ReSpinCount > 0 && PreviousResponse != null && PreviousResponse.ReSpinCount > 0;
		}
	}
}
