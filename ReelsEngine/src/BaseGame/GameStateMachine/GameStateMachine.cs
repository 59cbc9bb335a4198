/*
 * Runs a reel game as a state machine that routes on the latest response and the one before it,
 * both kept in one ResponseHolder that every state and transition receives. Each transition tests
 * either a condition on the current and previous response or the type of a posted event. A state
 * tries its transitions in the order they were added, so the first match wins. DoStart must come
 * first: it loads the start response and resumes InitGame. After that, DoSpin and DoStop post
 * player events, and Resume offers the response again to a waiting state. Subclasses can replace
 * the wiring by overriding CreateStates and CreateTransitions.
 */
using System;
using Evtero;
using Evtero.States;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ReelsEngine.BaseGame.GameStateMachine
{
    /// <summary>
    /// The reel game run on responses. DoStart gives the start game response (InitGame routes it
    /// to idle or a recovery), DoSpin requests a spin, the response routes MakeRequest to Stop
    /// while the reels stop, and Resume offers the response again when the game has shown it, so
    /// Stop routes on to scatter, bonus, free spins, gift spins or the regular spin. Spin states
    /// move on by themselves; Stop, Scatter, Bonus and the beginnings of free spins wait for
    /// Resume.
    /// </summary>
    public class GameStateMachine<TResponse> where TResponse : SpinResponse
    {
        #region States

        /// <summary>
        /// Assigned only in CreateStates; an override that does not assign a state leaves it null.
        /// </summary>
        public ResponseState<TResponse> InitGame { get; private set; }
        public ResponseState<TResponse> Idle { get; private set; }
        public MakeRequest<TResponse> MakeRequest { get; private set; }
        public ResponseState<TResponse> Stop { get; private set; }
        public ResponseState<TResponse> RegularSpin { get; private set; }
        public ResponseState<TResponse> BeginFreeSpins { get; private set; }
        public ResponseState<TResponse> FreeSpin { get; private set; }
        public ResponseState<TResponse> BeginGiftSpins { get; private set; }
        public ResponseState<TResponse> GiftSpin { get; private set; }
        public ResponseState<TResponse> EndOfFreeSpins { get; private set; }
        public ResponseState<TResponse> Scatter { get; private set; }
        public ResponseState<TResponse> Bonus { get; private set; }
        public ResponseState<TResponse> BonusRecovery { get; private set; }
        public ResponseState<TResponse> FreeSpinRecovery { get; private set; }
        public ResponseState<TResponse> GiftSpinRecovery { get; private set; }

        #endregion

        #region Transitions

        /// <summary>
        /// Assigned only in CreateTransitions. Every MakeRequestToStop transition leads to Stop;
        /// they differ only in the response they match.
        /// </summary>
        public ResponseTransition<TResponse> InitToIdle { get; private set; }
        public ResponseTransition<TResponse> InitToBonusRecovery { get; private set; }
        public ResponseTransition<TResponse> InitToFreeSpinRecovery { get; private set; }
        public ResponseTransition<TResponse> InitToGiftSpinRecovery { get; private set; }
        public ResponseTransition<TResponse> IdleToMakeRequest { get; private set; }
        public ResponseTransition<TResponse> ImmediatelyStopToStop { get; private set; }
        public ResponseTransition<TResponse> MakeRequestToStopScatter { get; private set; }
        public ResponseTransition<TResponse> MakeRequestToStopBonus { get; private set; }
        public ResponseTransition<TResponse> MakeRequestToStopBeginGift { get; private set; }
        public ResponseTransition<TResponse> MakeRequestToStopBeginFreeSpin { get; private set; }
        public ResponseTransition<TResponse> MakeRequestToStopGift { get; private set; }
        public ResponseTransition<TResponse> MakeRequestToStopFreeSpin { get; private set; }
        public ResponseTransition<TResponse> MakeRequestToStopRegularSpin { get; private set; }
        public ResponseTransition<TResponse> StopToScatter { get; private set; }
        public ResponseTransition<TResponse> StopToBonus { get; private set; }
        public ResponseTransition<TResponse> StopToBeginGiftSpin { get; private set; }
        public ResponseTransition<TResponse> StopToBeginFreeSpin { get; private set; }
        public ResponseTransition<TResponse> StopToGiftSpin { get; private set; }
        public ResponseTransition<TResponse> StopToFreeSpin { get; private set; }
        public ResponseTransition<TResponse> StopToEndGiftFreeSpin { get; private set; }
        public ResponseTransition<TResponse> StopToEndFreeSpin { get; private set; }
        public ResponseTransition<TResponse> StopToRegularSpin { get; private set; }
        public ResponseTransition<TResponse> RegularSpinToIdle { get; private set; }
        public ResponseTransition<TResponse> BeginFreeSpinsToFreeSpin { get; private set; }
        public ResponseTransition<TResponse> BeginGiftSpinsToGiftSpin { get; private set; }
        public ResponseTransition<TResponse> FreeSpinToMakeRequest { get; private set; }
        public ResponseTransition<TResponse> GiftSpinToMakeRequest { get; private set; }
        public ResponseTransition<TResponse> EndFreeSpinToIdle { get; private set; }
        public ResponseTransition<TResponse> ScatterToFreeSpin { get; private set; }
        public ResponseTransition<TResponse> ScatterToIdle { get; private set; }
        public ResponseTransition<TResponse> BonusToScatter { get; private set; }
        public ResponseTransition<TResponse> BonusToBeginFreeSpin { get; private set; }
        public ResponseTransition<TResponse> BonusToIdle { get; private set; }
        public ResponseTransition<TResponse> BonusRecoveryToIdle { get; private set; }
        public ResponseTransition<TResponse> FreeSpinRecoveryToFreeSpin { get; private set; }
        public ResponseTransition<TResponse> GiftSpinRecoveryToGiftSpin { get; private set; }

        #endregion

        protected readonly Game game;

        /// <summary>
        /// CreateStates and CreateTransitions are virtual and are called here, so overrides run
        /// before a derived constructor body and cannot rely on fields it sets. ResponseHolder and
        /// Stm must exist first because every state and transition takes them.
        /// </summary>
        public GameStateMachine(Game game, IFramePulse framePulse, ISpinRequestor<TResponse> spinRequestor)
        {
            this.game = game;
            SpinRequestor = spinRequestor;
            ResponseHolder = new ResponseHolder<TResponse>();
            Stm = new StateMachine(framePulse);
            CreateStates();
            CreateTransitions();
            // InitGame does not move on by itself; the Resume in DoStart is what moves it.
            Stm.InitialState = InitGame;
        }

        protected StateMachine Stm { get; private set; }

        protected ISpinRequestor<TResponse> SpinRequestor { get; private set; }

        /// <summary>
        /// Passed to every state, to MakeRequest and to every transition, so they all see the same
        /// current and previous response.
        /// </summary>
        protected ResponseHolder<TResponse> ResponseHolder { get; private set; }

        protected virtual void CreateStates()
        {
            InitGame = CreateState("InitGame");
            Idle = CreateState("Idle");
            // MakeRequest is built directly with the requestor and the holder instead of through
            // CreateState, which makes only plain ResponseState objects.
            MakeRequest = new MakeRequest<TResponse>(Stm, SpinRequestor, ResponseHolder, "MakeRequest");
            Stop = CreateState("Stop");
            // The true flag marks a passing state: the spin, end-of-free-spins and recovery states
            // move on without Resume, while the others wait for it.
            RegularSpin = CreateState("RegularSpin", true);
            BeginFreeSpins = CreateState("BeginFreeSpins");
            FreeSpin = CreateState("FreeSpin", true);
            BeginGiftSpins = CreateState("BeginGiftSpins");
            GiftSpin = CreateState("GiftSpin", true);
            EndOfFreeSpins = CreateState("EndOfFreeSpins", true);
            Scatter = CreateState("Scatter");
            Bonus = CreateState("Bonus");
            BonusRecovery = CreateState("BonusRecovery");
            FreeSpinRecovery = CreateState("FreeSpinRecovery", true);
            GiftSpinRecovery = CreateState("GiftSpinRecovery", true);
        }

        /// <summary>
        /// A state's transitions are tried in the order added, so each list ends with its
        /// fallback.
        /// </summary>
        protected virtual void CreateTransitions()
        {
            // First match wins: a bonus beats pending spins; with spins left, a non-gift run goes
            // to FreeSpinRecovery and a gift run falls through to GiftSpinRecovery; anything else
            // goes to Idle. Example: IsBonus true with Count 3 still lands in BonusRecovery.
            InitToBonusRecovery = Add(InitGame, BonusRecovery, (r, p) => r.IsBonus);
            // FreeSpinCount is tested first, so FreeSpins is non-null by the time IsGift is read.
            InitToFreeSpinRecovery = Add(InitGame, FreeSpinRecovery, (r, p) => FreeSpinCount(r) > 0 && !r.FreeSpins.IsGift);
            InitToGiftSpinRecovery = Add(InitGame, GiftSpinRecovery, (r, p) => FreeSpinCount(r) > 0);
            InitToIdle = Add(InitGame, Idle, (r, p) => true);

            // Idle has only this transition, so it leaves only on a SpinEvent posted by DoSpin.
            IdleToMakeRequest = Add(Idle, MakeRequest, typeof(SpinEvent));

            // Added first so a StopEvent moves MakeRequest to Stop before any response condition
            // is tried.
            ImmediatelyStopToStop = Add(MakeRequest, Stop, typeof(StopEvent));
            // The remaining MakeRequest transitions follow the same order as Stop's own list, with
            // the regular spin as the fallback.
            MakeRequestToStopScatter = Add(MakeRequest, Stop, (r, p) => r.IsScatter);
            MakeRequestToStopBonus = Add(MakeRequest, Stop, (r, p) => r.IsBonus);
            // A gift begin is tested before the general begin because a gift begin also satisfies
            // IsBegin; the running-spin pair below keeps the same gift-first order.
            MakeRequestToStopBeginGift = Add(MakeRequest, Stop, (r, p) => IsBegin(r) && r.FreeSpins.IsGift);
            MakeRequestToStopBeginFreeSpin = Add(MakeRequest, Stop, (r, p) => IsBegin(r));
            MakeRequestToStopGift = Add(MakeRequest, Stop, (r, p) => FreeSpinCount(r) > 0 && r.FreeSpins.IsGift);
            MakeRequestToStopFreeSpin = Add(MakeRequest, Stop, (r, p) => FreeSpinCount(r) > 0);
            MakeRequestToStopRegularSpin = Add(MakeRequest, Stop, (r, p) => true);

            // After Resume, Stop routes by priority: scatter, then bonus, then the beginning of
            // gift or free spins, then running gift or free spins, then the end of a run, then the
            // regular spin.
            StopToScatter = Add(Stop, Scatter, (r, p) => r.IsScatter);
            StopToBonus = Add(Stop, Bonus, (r, p) => r.IsBonus);
            StopToBeginGiftSpin = Add(Stop, BeginGiftSpins, (r, p) => IsBegin(r) && r.FreeSpins.IsGift);
            StopToBeginFreeSpin = Add(Stop, BeginFreeSpins, (r, p) => IsBegin(r));
            StopToGiftSpin = Add(Stop, GiftSpin, (r, p) => FreeSpinCount(r) > 0 && r.FreeSpins.IsGift);
            StopToFreeSpin = Add(Stop, FreeSpin, (r, p) => FreeSpinCount(r) > 0);
            // The end of a run is read from the previous response: when the current response has
            // no spins left but the one before had, for example previous Count 1 and current Count
            // 0, Stop goes to EndOfFreeSpins. The null check covers a holder with no previous
            // response.
            StopToEndGiftFreeSpin = Add(Stop, EndOfFreeSpins, (r, p) => p != null && FreeSpinCount(p) > 0 && p.FreeSpins.IsGift);
            // Without the gift flag the same end condition still leads to EndOfFreeSpins.
            StopToEndFreeSpin = Add(Stop, EndOfFreeSpins, (r, p) => p != null && FreeSpinCount(p) > 0);
            StopToRegularSpin = Add(Stop, RegularSpin, (r, p) => true);

            // Each of these states has one unconditional transition.
            RegularSpinToIdle = Add(RegularSpin, Idle, (r, p) => true);
            BeginFreeSpinsToFreeSpin = Add(BeginFreeSpins, FreeSpin, (r, p) => true);
            BeginGiftSpinsToGiftSpin = Add(BeginGiftSpins, GiftSpin, (r, p) => true);
            FreeSpinToMakeRequest = Add(FreeSpin, MakeRequest, (r, p) => true);
            GiftSpinToMakeRequest = Add(GiftSpin, MakeRequest, (r, p) => true);
            EndFreeSpinToIdle = Add(EndOfFreeSpins, Idle, (r, p) => true);

            // Scatter goes on into FreeSpin when the response carries spins, and otherwise returns
            // to Idle.
            ScatterToFreeSpin = Add(Scatter, FreeSpin, (r, p) => FreeSpinCount(r) > 0);
            ScatterToIdle = Add(Scatter, Idle, (r, p) => true);
            // Bonus checks scatter first, then a free spin begin, and otherwise returns to Idle.
            BonusToScatter = Add(Bonus, Scatter, (r, p) => r.IsScatter);
            BonusToBeginFreeSpin = Add(Bonus, BeginFreeSpins, (r, p) => IsBegin(r));
            BonusToIdle = Add(Bonus, Idle, (r, p) => true);
            BonusRecoveryToIdle = Add(BonusRecovery, Idle, (r, p) => true);
            // The recovery states go straight into the spin states, skipping BeginFreeSpins and
            // BeginGiftSpins.
            FreeSpinRecoveryToFreeSpin = Add(FreeSpinRecovery, FreeSpin, (r, p) => true);
            GiftSpinRecoveryToGiftSpin = Add(GiftSpinRecovery, GiftSpin, (r, p) => true);
        }

        /// <summary>
        /// Protected so subclasses can add states of the same kind; each state made here gets
        /// ResponseHolder and is registered on Stm.
        /// </summary>
        protected ResponseState<TResponse> CreateState(string id, bool passing = false)
        {
            var state = new ResponseState<TResponse>(ResponseHolder, id, passing);
            Stm.AddState(state);
            return state;
        }

        /// <summary>
        /// By their use in CreateTransitions, the condition's arguments are the current response
        /// and then the previous one.
        /// </summary>
        private ResponseTransition<TResponse> Add(AbstractState source, AbstractState target, Func<TResponse, TResponse, bool> condition)
        {
            var transition = new ConditionTransition<TResponse>(target, ResponseHolder, condition);
            source.AddTransition(transition);
            return transition;
        }

        /// <summary>
        /// Matches on the type of the posted event, as for SpinEvent and StopEvent.
        /// </summary>
        private ResponseTransition<TResponse> Add(AbstractState source, AbstractState target, Type eventType)
        {
            var transition = new ConditionTransition<TResponse>(target, ResponseHolder, eventType);
            source.AddTransition(transition);
            return transition;
        }

        /// <summary>
        /// Treats a missing FreeSpins block as zero spins, so the conditions need no null check of
        /// their own.
        /// </summary>
        private static int FreeSpinCount(TResponse response)
        {
            return response.FreeSpins != null ? response.FreeSpins.Count : 0;
        }

        /// <summary>
        /// False when FreeSpins is missing.
        /// </summary>
        private static bool IsBegin(TResponse response)
        {
            return response.FreeSpins != null && response.FreeSpins.IsBegin;
        }

        /// <summary>
        /// Starts the machine afresh on the start game response.
        /// </summary>
        public void DoStart(TResponse startResponse)
        {
            // Stopping first lets DoStart restart a running machine. Set moves the old current
            // response to previous before the start response becomes current.
            Stm.Stop();
            ResponseHolder.Set(startResponse);
            Stm.Start();
            // InitGame waits for a response, so this Resume is what routes it.
            Resume();
        }

        public void DoSpin()
        {
            // In the wiring above only Idle has a SpinEvent transition, so in other states the
            // event matches none.
            Stm.PostEvent(new SpinEvent());
        }

        public void DoStop()
        {
            // In the wiring above only MakeRequest listens for StopEvent.
            Stm.PostEvent(new StopEvent());
        }

        /// <summary>
        /// Offers the current response to the active state again, so a waiting state goes on.
        /// </summary>
        public void Resume()
        {
            // Offers the held current response again rather than a new one, so a waiting state
            // such as Stop or Scatter picks its next state from it.
            Stm.PostEvent(new ResponseEvent<TResponse>(ResponseHolder.CurrentResponse));
        }

        public AbstractState GetActiveState()
        {
            // Returns the first active state, or null when none is active.
            return Stm.ActiveStates.Count > 0 ? Stm.ActiveStates[0] : null;
        }

        public bool ActiveStateIs(FastString id)
        {
            var state = GetActiveState();
            // Compares only the first active state; false when none is active.
            return state != null && state.Id == id;
        }
    }
}
