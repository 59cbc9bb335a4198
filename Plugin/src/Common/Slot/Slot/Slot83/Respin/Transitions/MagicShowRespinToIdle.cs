/*
 * Defines a state-machine transition to the given target state, taken on a spin response only when
 * that response lists no free spins.
 */
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;
using Evtero.States;

namespace Plugin.Common.Slot.Slot.Slot83.Respin.Transitions
{
	/// <summary>
	/// Generic over the response type, so any SpinResponse subtype can be tested.
	/// </summary>
	class MagicShowRespinToIdle<TResponse> : ResponseTransition<TResponse>
		where TResponse : SpinResponse
	{
		/// <summary>
		/// Both arguments go straight to the base transition; this class adds only the response
		/// test.
		/// </summary>
		public MagicShowRespinToIdle(AbstractState targetState, ResponseHolder<TResponse> responseHolder)
			: base(targetState, responseHolder)
		{
		}

		/// <summary>
		/// Leaves the respin for idle only when no free spins remain.
		/// </summary>
		protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
		{
			// Even one pending free spin fails the test.
			return re.Response.FreeSpins.Count == 0;
		}
	}
}
