/*
 * Sends the game back to gift spins after respins when free spins remain and are flagged as gift.
 */
namespace Plugin.Common.Slot.RespinsSlot.Transitions
{
	using Evtero.States;
	using ReelsEngine.BaseGame.GameStateMachine.Events;
	using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
	using ReelsEngine.BaseGame.ReelNetAPI;

	/// <summary>
	/// Respins ended with gift spins left: the gift spins go on.
	/// </summary>
	internal class EndRespinsToGiftSpin<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
	{
		public EndRespinsToGiftSpin(AbstractState targetState, ResponseHolder<TResponse> responseHolder)
			: base(targetState, responseHolder)
		{
		}

		protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
		{
			// This is the mirror of EndRespinsToFreeSpin's test: Count 2 with IsGift true matches
			// only here.
			return re.Response.FreeSpins.Count > 0 && re.Response.FreeSpins.IsGift;
		}
	}
}
