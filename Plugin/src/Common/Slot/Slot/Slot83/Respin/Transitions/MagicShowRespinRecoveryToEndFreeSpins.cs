/*
 * A response transition to the target state given at construction. It fires only when the
 * response's free-spin count is exactly one.
 */
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using Evtero.States;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace Plugin.Common.Slot.Slot.Slot83.Respin.Transitions
{
	class MagicShowRespinRecoveryToEndFreeSpins<TResponse> : ResponseTransition<TResponse>
		where TResponse : SpinResponse
	{

		public MagicShowRespinRecoveryToEndFreeSpins(AbstractState targetState, ResponseHolder<TResponse> responseHolder)
			: base(targetState, responseHolder)
		{
		}

		protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
		{
			// Counts of zero do not match; counts above one are taken by
			// MagicShowRespinToFreeSpins or MagicShowRespinToGiftsSpins.
			return re.Response.FreeSpins.Count == 1;
		}
	}
}
