/*
 * From InitGame, sends a response to RespinRecovery only when icon 15 sits on reel index 2 and
 * both FreeSpins.Count and TotalFreeSpins are zero.
 */
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;
using State = Evtero.States.AbstractState;

namespace Plugin.Common.Slot.Slot.Slot83.Respin.Transitions
{
  internal class MagicShowInitToRespinRecovery<TResponse> : ResponseTransition<TResponse>
    where TResponse : SpinResponse
  {
    public MagicShowInitToRespinRecovery(State targetState, ResponseHolder<TResponse> responseHolder)
      : base(targetState, responseHolder)
    {
    }

    /// <summary>
    /// For example, Count 0 and TotalFreeSpins 0 with a 15 give true, while TotalFreeSpins 2 gives
    /// false.
    /// </summary>
    protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
    {
      return MagicShowUtils.IsNeedRunCloning(re.Response)
        && re.Response.FreeSpins.Count == 0
        && re.Response.TotalFreeSpins == 0;
    }
  }
}
