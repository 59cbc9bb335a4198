/*
 * Moves from FreeSpinRecovery to RespinRecovery when a response has icon 15 on reel index 2 and
 * either pending free spins or a positive total.
 */
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;
using State = Evtero.States.AbstractState;

namespace Plugin.Common.Slot.Slot.Slot83.Respin.Transitions
{
  internal class MagicShowFreespinRecoveryToRespinRecovery<TResponse> : ResponseTransition<TResponse>
    where TResponse : SpinResponse
  {
    public MagicShowFreespinRecoveryToRespinRecovery(State targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder)
    {
    }

    /// <summary>
    /// IsGift is not checked here. FreeSpins.Count 0 with TotalFreeSpins 3 still passes.
    /// </summary>
    protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
    {
      return MagicShowUtils.IsNeedRunCloning(re.Response)
        && (re.Response.FreeSpins.Count > 0 || re.Response.TotalFreeSpins > 0);
    }
  }
}
