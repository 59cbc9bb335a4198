/*
 * Extends the base game state machine with a RespinRecovery state and nine transitions around it.
 * Responses with icon 15 on reel index 2 route into RespinRecovery from InitGame,
 * FreeSpinRecovery, GiftSpinRecovery, BeginFreeSpins or BeginGiftSpins, and each transition uses
 * the free-spin fields to decide when it applies. From RespinRecovery, transitions lead to
 * EndOfFreeSpins, Idle, FreeSpin or GiftSpin. All of them share the machine's ResponseHolder.
 */
using Evtero;
using Plugin.Common.Slot.Slot.Slot83.Respin.Transitions;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace Plugin.Common.Slot.Slot.Slot83.Respin
{
  internal class MagicShowGameStateMachine<TResponse> : GameStateMachine<TResponse>
    where TResponse : SpinResponse
  {
    public ResponseState<TResponse> RespinRecovery { get; private set; }

    public MagicShowFreespinRecoveryToRespinRecovery<TResponse> FreespinRecoveryToRespinRecovery { get; private set; }
    public MagicShowGiftspinRecoveryToRespinRecovery<TResponse> GiftspinRecoveryToRespinRecovery { get; private set; }
    public MagicShowBeginFreeSpinsToRespinRecovery<TResponse> BeginFreeSpinsToRespinRecovery { get; private set; }
    public MagicShowBeginGiftSpinsToRespinRecovery<TResponse> BeginGiftSpinsToRespinRecovery { get; private set; }
    public MagicShowRespinToIdle<TResponse> MagicShowRespinToIdle { get; private set; }
    public MagicShowRespinRecoveryToEndFreeSpins<TResponse> MagicShowRespinRecoveryToEndFreeSpins { get; private set; }
    public MagicShowRespinToFreeSpins<TResponse> MagicShowRespinToFreeSpins { get; private set; }
    public MagicShowRespinToGiftsSpins<TResponse> MagicShowRespinToGiftsSpins { get; private set; }
    public MagicShowInitToRespinRecovery<TResponse> MagicShowInitToRespinRecovery { get; private set; }

    public MagicShowGameStateMachine(Game game, IFramePulse pulse, ISpinRequestor<TResponse> spinRequestor)
      : base(game, pulse, spinRequestor)
    {
    }

    /// <summary>
    /// The base states are created first, then RespinRecovery is added beside them.
    /// </summary>
    protected override void CreateStates()
    {
      base.CreateStates();
      RespinRecovery = CreateState("RespinRecovery");
    }

    protected override void CreateTransitions()
    {
      base.CreateTransitions();

      // Each transition's target is its first constructor argument, and its source is the state
      // AddTransition is called on. The base states and RespinRecovery must already exist here.
      MagicShowRespinRecoveryToEndFreeSpins = new MagicShowRespinRecoveryToEndFreeSpins<TResponse>(EndOfFreeSpins, ResponseHolder);
      RespinRecovery.AddTransition(MagicShowRespinRecoveryToEndFreeSpins);

      FreespinRecoveryToRespinRecovery = new MagicShowFreespinRecoveryToRespinRecovery<TResponse>(RespinRecovery, ResponseHolder);
      FreeSpinRecovery.AddTransition(FreespinRecoveryToRespinRecovery);

      GiftspinRecoveryToRespinRecovery = new MagicShowGiftspinRecoveryToRespinRecovery<TResponse>(RespinRecovery, ResponseHolder);
      GiftSpinRecovery.AddTransition(GiftspinRecoveryToRespinRecovery);

      BeginFreeSpinsToRespinRecovery = new MagicShowBeginFreeSpinsToRespinRecovery<TResponse>(RespinRecovery, ResponseHolder);
      BeginFreeSpins.AddTransition(BeginFreeSpinsToRespinRecovery);

      BeginGiftSpinsToRespinRecovery = new MagicShowBeginGiftSpinsToRespinRecovery<TResponse>(RespinRecovery, ResponseHolder);
      BeginGiftSpins.AddTransition(BeginGiftSpinsToRespinRecovery);

      MagicShowRespinToIdle = new MagicShowRespinToIdle<TResponse>(Idle, ResponseHolder);
      RespinRecovery.AddTransition(MagicShowRespinToIdle);

      MagicShowRespinToFreeSpins = new MagicShowRespinToFreeSpins<TResponse>(FreeSpin, ResponseHolder);
      RespinRecovery.AddTransition(MagicShowRespinToFreeSpins);

      MagicShowRespinToGiftsSpins = new MagicShowRespinToGiftsSpins<TResponse>(GiftSpin, ResponseHolder);
      RespinRecovery.AddTransition(MagicShowRespinToGiftsSpins);

      MagicShowInitToRespinRecovery = new MagicShowInitToRespinRecovery<TResponse>(RespinRecovery, ResponseHolder);
      // Lets a response entering InitGame go straight to RespinRecovery when the transition's test
      // passes.
      InitGame.AddTransition(MagicShowInitToRespinRecovery);
    }
  }
}
