/*
 * Moves from GiftSpinRecovery to RespinRecovery when a response has icon 15 on reel index 2 and a
 * non-empty FreeSpins set marked as gift.
 */
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;
using State = Evtero.States.AbstractState;

namespace Plugin.Common.Slot.Slot.Slot83.Respin.Transitions
{
  internal class MagicShowGiftspinRecoveryToRespinRecovery<TResponse> : ResponseTransition<TResponse>
    where TResponse : SpinResponse
  {
    public MagicShowGiftspinRecoveryToRespinRecovery(State targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder)
    {
    }

    /// <summary>
    /// TotalFreeSpins is not consulted. FreeSpins.Count must be above zero and IsGift must be set.
    /// </summary>
    protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
    {
      return MagicShowUtils.IsNeedRunCloning(re.Response)
        && re.Response.FreeSpins.Count > 0
        && re.Response.FreeSpins.IsGift;
    }
  }
}
