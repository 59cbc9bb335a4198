/*
 * Extends the base game state machine with a Respin request state and a RespinRecovery state.
 * Regular and free spins can continue into a respin, a respin leads to Stop, and Stop can respin
 * again or end free spins. Init, free-spin and gift-spin recovery, begin free/gift spins and end
 * of free spins can all route into RespinRecovery, which leads on to Respin. Transitions are
 * public properties so other components can attach animations to them, for example through
 * AddParallelAction. CreateTransitions relies on Respin and RespinRecovery already existing from
 * CreateStates.
 */
using Evtero;
using Evtero.Actions;
using Evtero.States;
using Plugin.Common.Slot.Slot.Slot57.Transitions;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace Plugin.Common.Slot.Slot.Slot57
{
    internal class FreeFallGameStateMachine<TResponse> : GameStateMachine<TResponse>
        where TResponse : SpinResponse
    {
        public MakeRequest<TResponse> Respin { get; private set; }
        public ResponseState<TResponse> RespinRecovery { get; private set; }

        public RegularSpinToRespin<TResponse> RegularSpinToRespin { get; private set; }
        public FreeSpinToRespin<TResponse> FreeSpinToRespin { get; private set; }
        public RespinToStop<TResponse> RespinToStop { get; private set; }
        public EndFreeSpinToRespinRecovery<TResponse> EndFreeSpinToRespinRecovery { get; private set; }
        public RespinRecoveryToRespin<TResponse> RespinRecoveryToRespin { get; private set; }
        public InitToRespinRecovery<TResponse> InitToRespinRecovery { get; private set; }
        public FreespinRecoveryToRespinRecovery<TResponse> FreespinRecoveryToRespinRecovery { get; private set; }
        public GiftspinRecoveryToRespinRecovery<TResponse> GiftspinRecoveryToRespinRecovery { get; private set; }
        public StopToEndFreeSpinsWithoutCollapsing<TResponse> StopToEndFreeSpinsWithoutCollapsing { get; private set; }
        public BeginFreeSpinsToRespinRecovery<TResponse> BeginFreeSpinsToRespinRecovery { get; private set; }
        public BeginGiftSpinsToRespinRecovery<TResponse> BeginGiftSpinsToRespinRecovery { get; private set; }
        public StopToReSpin<TResponse> StopToReSpin { get; private set; }

        public FreeFallGameStateMachine(Game game, IFramePulse pulse, ISpinRequestor<TResponse> spinRequestor)
            : base(game, pulse, spinRequestor)
        {
        }

        protected override void CreateStates()
        {
            base.CreateStates();
            // Respin shares the base SpinRequestor and ResponseHolder, so a respin issues a
            // request through the same channel as ordinary spins.
            Respin = new MakeRequest<TResponse>(Stm, SpinRequestor, ResponseHolder, "Respin");
            // Created through the base helper rather than as a request state. It is the target of
            // every recovery route below, and its only added way out is RespinRecoveryToRespin.
            RespinRecovery = CreateState("RespinRecovery");
        }

        protected override void CreateTransitions()
        {
            base.CreateTransitions();

            // Clears the source state of the base StopToEndFreeSpin transition. Further down, Stop
            // gets StopToEndFreeSpinsWithoutCollapsing as its route into EndOfFreeSpins.
            StopToEndFreeSpin.SourceState = null;

            // Each transition is built with its target state and the shared ResponseHolder, then
            // added to its source state. The conditions that pick a transition live in the
            // transition classes.
            RegularSpinToRespin = new RegularSpinToRespin<TResponse>(Respin, ResponseHolder);
            RegularSpin.AddTransition(RegularSpinToRespin);

            FreeSpinToRespin = new FreeSpinToRespin<TResponse>(Respin, ResponseHolder);
            FreeSpin.AddTransition(FreeSpinToRespin);

            RespinToStop = new RespinToStop<TResponse>(Stop, ResponseHolder);
            Respin.AddTransition(RespinToStop);

            EndFreeSpinToRespinRecovery = new EndFreeSpinToRespinRecovery<TResponse>(RespinRecovery, ResponseHolder);
            EndOfFreeSpins.AddTransition(EndFreeSpinToRespinRecovery);

            RespinRecoveryToRespin = new RespinRecoveryToRespin<TResponse>(Respin, ResponseHolder);
            RespinRecovery.AddTransition(RespinRecoveryToRespin);

            InitToRespinRecovery = new InitToRespinRecovery<TResponse>(RespinRecovery, ResponseHolder);
            InitGame.AddTransition(InitToRespinRecovery);

            FreespinRecoveryToRespinRecovery = new FreespinRecoveryToRespinRecovery<TResponse>(RespinRecovery, ResponseHolder);
            FreeSpinRecovery.AddTransition(FreespinRecoveryToRespinRecovery);

            GiftspinRecoveryToRespinRecovery = new GiftspinRecoveryToRespinRecovery<TResponse>(RespinRecovery, ResponseHolder);
            GiftSpinRecovery.AddTransition(GiftspinRecoveryToRespinRecovery);

            // Stop gains two outgoing transitions here: this one into EndOfFreeSpins and the next
            // one into Respin.
            StopToEndFreeSpinsWithoutCollapsing = new StopToEndFreeSpinsWithoutCollapsing<TResponse>(EndOfFreeSpins, ResponseHolder);
            Stop.AddTransition(StopToEndFreeSpinsWithoutCollapsing);

            StopToReSpin = new StopToReSpin<TResponse>(Respin, ResponseHolder);
            Stop.AddTransition(StopToReSpin);

            BeginFreeSpinsToRespinRecovery = new BeginFreeSpinsToRespinRecovery<TResponse>(RespinRecovery, ResponseHolder);
            BeginFreeSpins.AddTransition(BeginFreeSpinsToRespinRecovery);

            BeginGiftSpinsToRespinRecovery = new BeginGiftSpinsToRespinRecovery<TResponse>(RespinRecovery, ResponseHolder);
            BeginGiftSpins.AddTransition(BeginGiftSpinsToRespinRecovery);
        }

        /// <summary>
        /// If the transition has no animation, the action becomes its animation; otherwise the
        /// existing and new actions run side by side. For example, adding A and then B to an empty
        /// transition gives ParallelAction(A, B).
        /// </summary>
        public void AddParallelAction(AbstractTransition transition, AbstractIntervalAction action)
        {
            transition.Animation = transition.Animation != null ? new ParallelAction(transition.Animation, action) : action;
        }
    }
}
