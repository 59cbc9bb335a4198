/*
 * Returns to idle after respins only when neither the current nor the previous response counts any
 * free spins.
 */
namespace Plugin.Common.Slot.RespinsSlot.Transitions
{
	using Evtero.States;
	using ReelsEngine.BaseGame.GameStateMachine.Events;
	using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
	using ReelsEngine.BaseGame.ReelNetAPI;

	/// <summary>
	/// Respins ended outside free spins: back to idle.
	/// </summary>
	internal class EndRespinsToIdle<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
	{
		public EndRespinsToIdle(AbstractState targetState, ResponseHolder<TResponse> responseHolder)
			: base(targetState, responseHolder)
		{
		}

		protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
		{
			// A null previous response counts as having no free spins; previous Count 1 with
			// current 0 goes to EndRespinsToEndFreeSpin instead.
			return re.Response.FreeSpins.Count == 0 && (PreviousResponse == null || PreviousResponse.FreeSpins.Count == 0);
		}
	}
}
