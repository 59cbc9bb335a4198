/*
 * Fires on non-gift responses with more than one free spin. It moves to the target state and
 * reposts a SpinEvent to the state machine.
 */
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;
using Evtero.States;
using Evtero.Events;

namespace Plugin.Common.Slot.Slot.Slot83.Respin.Transitions
{
	class MagicShowRespinToFreeSpins<TResponse> : RepostResponseTransition<TResponse>
		where TResponse : SpinResponse
	{
		public MagicShowRespinToFreeSpins(AbstractState targetState, ResponseHolder<TResponse> responseHolder)
			: base(targetState, responseHolder)
		{
		}

		protected override void RepostEvent()
		{
			StateMachine.PostEvent(new SpinEvent());
		}

		protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
		{
			// MagicShowRespinToGiftsSpins takes the same counts when IsGift is true, and a count
			// of one goes to MagicShowRespinRecoveryToEndFreeSpins.
			return re.Response.FreeSpins.Count > 1 && !re.Response.FreeSpins.IsGift;
		}
	}
}
