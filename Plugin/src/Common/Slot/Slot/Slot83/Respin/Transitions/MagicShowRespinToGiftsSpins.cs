/*
 * Fires on gift responses with more than one free spin. It moves to the target state and reposts a
 * SpinEvent to the state machine.
 */
using ReelsEngine.BaseGame.GameStateMachine.Transitions;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using Evtero.States;
using Evtero.Events;

namespace Plugin.Common.Slot.Slot.Slot83.Respin.Transitions
{
	class MagicShowRespinToGiftsSpins<TResponse> : RepostResponseTransition<TResponse>
		where TResponse : SpinResponse
	{

		public MagicShowRespinToGiftsSpins(AbstractState targetState, ResponseHolder<TResponse> responseHolder)
			: base(targetState, responseHolder)
		{
		}

		protected override void RepostEvent()
		{
			// The same repost as in MagicShowRespinToFreeSpins.
			StateMachine.PostEvent(new SpinEvent());
		}

		protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
		{
			// Uses the same count test as MagicShowRespinToFreeSpins but requires IsGift, so for
			// any count above one exactly one of the two matches.
			return re.Response.FreeSpins.Count > 1 && re.Response.FreeSpins.IsGift;
		}
	}
}
