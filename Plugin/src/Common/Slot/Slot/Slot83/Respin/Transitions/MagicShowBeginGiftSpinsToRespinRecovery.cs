/*
 * Transition from BeginGiftSpins to RespinRecovery, taken when a response has icon 15 on reel
 * index 2 and a non-empty FreeSpins set marked as gift.
 */
using Evtero.Events;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;
using State = Evtero.States.AbstractState;

namespace Plugin.Common.Slot.Slot.Slot83.Respin.Transitions
{
  public class MagicShowBeginGiftSpinsToRespinRecovery<TResponse> : RepostResponseTransition<TResponse>
    where TResponse : SpinResponse
  {
    public MagicShowBeginGiftSpinsToRespinRecovery(State targetState, ResponseHolder<TResponse> responseHolder)
      : base(targetState, responseHolder)
    {
    }

    /// <summary>
    /// Supplies the event the repost base class sends, which here is a fresh SpinEvent.
    /// </summary>
    protected override void RepostEvent()
    {
      StateMachine.PostEvent(new SpinEvent());
    }

    /// <summary>
    /// For example, FreeSpins.Count 3 with IsGift true and a 15 on reel 2 gives true. With IsGift
    /// false, the free-spin variant applies instead.
    /// </summary>
    protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
    {
      return MagicShowUtils.IsNeedRunCloning(re.Response)
        && re.Response.FreeSpins.Count > 0
        && re.Response.FreeSpins.IsGift;
    }
  }
}
