/*
 * Builds the base game's state machine on the given frame pulse, with one State per ReelsStates
 * id, linked by transitions that fire on a FastString event name. GoTo posts that name. Most
 * transitions listen for their target's own id, but two listen for another name, so the move stops
 * in an extra state on the way. The constructor's order is fixed: first the machine, then the
 * states, then the initial state Idle, then the transitions. Callers keep the public transition
 * references to attach actions through AddParallelAction, and use ActiveStateIs and EndActiveState
 * on the first active state.
 */
using Evtero;
using Evtero.Actions;
using Evtero.Events;
using Evtero.States;

namespace ReelsEngine.BaseGame
{
    /// <summary>
    /// The reel game's states and the transitions between them. A move is asked for by the name of
    /// the target state (GoTo); the active state's transition to that state fires, plays its
    /// Animation and enters the target. Names follow ReelsStates.
    /// </summary>
    public class BaseGameLogic : AbstractGameLogic
    {
        #region States

        /// <summary>
        /// Each state property holds the State registered under the ReelsStates id of the same
        /// name, assigned once in the constructor.
        /// </summary>
        public State Idle { get; private set; }
        public State MakeRequest { get; private set; }
        public State Stopping { get; private set; }
        public State Stop { get; private set; }
        public State NextProcess { get; private set; }
        public State RegularSpin { get; private set; }
        public State AutoSpin { get; private set; }
        public State StartFreeSpin { get; private set; }
        public State FreeSpin { get; private set; }
        public State EndFreeSpin { get; private set; }
        public State FreeSpinRecovery { get; private set; }
        public State StartReSpin { get; private set; }
        public State ReSpin { get; private set; }
        public State LastReSpin { get; private set; }
        public State EndReSpin { get; private set; }
        public State ReSpinRecovery { get; private set; }
        public State Scatter { get; private set; }
        public State Bonus { get; private set; }

        #endregion

        #region Transitions

        /// <summary>
        /// Each transition property is named by its source and then its target, and is set once in
        /// the constructor. Callers keep these references to attach actions with AddParallelAction.
        /// </summary>
        public AbstractTransition IdleToMakeRequest { get; private set; }
        public AbstractTransition IdleToBonus { get; private set; }
        public AbstractTransition IdleToScatter { get; private set; }
        public AbstractTransition IdleToFreeSpinsRecovery { get; private set; }
        public AbstractTransition IdleToStartReSpin { get; private set; }
        public AbstractTransition IdleToLastReSpin { get; private set; }
        public AbstractTransition IdleToReSpinRecovery { get; private set; }
        public AbstractTransition MakeRequestToStoppingNextProcess { get; private set; }
        public AbstractTransition StoppingToNextProcess { get; private set; }
        public AbstractTransition StoppingToStop { get; private set; }
        public AbstractTransition StopToNextProcess { get; private set; }
        public AbstractTransition NextProcessToBonus { get; private set; }
        public AbstractTransition NextProcessToScatter { get; private set; }
        public AbstractTransition NextProcessToStartReSpin { get; private set; }
        public AbstractTransition NextProcessToLastReSpin { get; private set; }
        public AbstractTransition NextProcessToReSpin { get; private set; }
        public AbstractTransition NextProcessToEndReSpin { get; private set; }
        public AbstractTransition NextProcessToStartFreeSpin { get; private set; }
        public AbstractTransition NextProcessToFreeSpin { get; private set; }
        public AbstractTransition NextProcessToRegularSpin { get; private set; }
        public AbstractTransition RegularSpinToIdle { get; private set; }
        public AbstractTransition RegularSpinsToAutoSpins { get; private set; }
        public AbstractTransition RegularSpinToEndFreeSpin { get; private set; }
        public AbstractTransition AutoSpinsToMakeRequest { get; private set; }
        public AbstractTransition AutoSpinToIdle { get; private set; }
        public AbstractTransition StartFreeSpinToFreeSpin { get; private set; }
        public AbstractTransition FreeSpinToMakeRequest { get; private set; }
        public AbstractTransition EndFreeSpinToRegularSpin { get; private set; }
        public AbstractTransition EndFreeSpinToIdle { get; private set; }
        public AbstractTransition FreeSpinRecoveryToMakeRequest { get; private set; }
        public AbstractTransition FreeSpinRecoveryToStartReSpin { get; private set; }
        public AbstractTransition FreeSpinRecoveryToLastReSpin { get; private set; }
        public AbstractTransition FreeSpinRecoveryToReSpinRecovery { get; private set; }
        public AbstractTransition StartReSpinToReSpin { get; private set; }
        public AbstractTransition ReSpinToMakeRequest { get; private set; }
        public AbstractTransition LastReSpinToMakeRequest { get; private set; }
        public AbstractTransition ReSpinRecoveryToMakeRequest { get; private set; }
        public AbstractTransition EndReSpinToFreeSpin { get; private set; }
        public AbstractTransition EndReSpinToRegularSpin { get; private set; }
        public AbstractTransition EndReSpinToIdle { get; private set; }
        public AbstractTransition ScatterToNextProcess { get; private set; }
        public AbstractTransition ScatterToMakeRequest { get; private set; }
        public AbstractTransition BonusToNextProcess { get; private set; }
        public AbstractTransition BonusToScatter { get; private set; }

        #endregion

        /// <summary>
        /// The frame pulse goes to the StateMachine, which plays state and transition actions on
        /// it.
        /// </summary>
        public BaseGameLogic(IFramePulse framePulse)
        {
            StateMachine = new StateMachine(framePulse);

            // The ids come from ReelsStates, so GoTo(ReelsStates.X) and
            // ActiveStateIs(ReelsStates.X) refer to these states.
            Idle = AddState(ReelsStates.Idle);
            MakeRequest = AddState(ReelsStates.MakeRequest);
            Stopping = AddState(ReelsStates.Stopping);
            Stop = AddState(ReelsStates.Stop);
            NextProcess = AddState(ReelsStates.NextProcess);
            RegularSpin = AddState(ReelsStates.RegularSpin);
            AutoSpin = AddState(ReelsStates.AutoSpin);
            StartFreeSpin = AddState(ReelsStates.StartFreeSpin);
            FreeSpin = AddState(ReelsStates.FreeSpin);
            EndFreeSpin = AddState(ReelsStates.EndFreeSpin);
            FreeSpinRecovery = AddState(ReelsStates.FreeSpinRecovery);
            StartReSpin = AddState(ReelsStates.StartReSpin);
            ReSpin = AddState(ReelsStates.ReSpin);
            LastReSpin = AddState(ReelsStates.LastReSpin);
            EndReSpin = AddState(ReelsStates.EndReSpin);
            ReSpinRecovery = AddState(ReelsStates.ReSpinRecovery);
            Scatter = AddState(ReelsStates.Scatter);
            Bonus = AddState(ReelsStates.Bonus);
            // Set after every state exists and before any transition is added, so the machine
            // begins in Idle.
            StateMachine.InitialState = Idle;

            // From Idle, GoTo can enter a request, a bonus, a scatter, free spin or respin
            // recovery, or a respin start directly; for example, GoTo(ReelsStates.Bonus) from Idle
            // enters Bonus.
            IdleToMakeRequest = AddTransition(Idle, MakeRequest);
            IdleToBonus = AddTransition(Idle, Bonus);
            IdleToScatter = AddTransition(Idle, Scatter);
            IdleToFreeSpinsRecovery = AddTransition(Idle, FreeSpinRecovery);
            IdleToStartReSpin = AddTransition(Idle, StartReSpin);
            IdleToLastReSpin = AddTransition(Idle, LastReSpin);
            IdleToReSpinRecovery = AddTransition(Idle, ReSpinRecovery);

            // The response asks for NextProcess; the reels stop on the way there.
            MakeRequestToStoppingNextProcess = AddTransition(MakeRequest, Stopping, ReelsStates.NextProcess);
            // Once in Stopping, GoTo(NextProcess) skips Stop, while GoTo(Stop) enters Stop, which
            // then needs GoTo(NextProcess) to go on.
            StoppingToNextProcess = AddTransition(Stopping, NextProcess);
            StoppingToStop = AddTransition(Stopping, Stop);
            StopToNextProcess = AddTransition(Stop, NextProcess);

            // NextProcess is the branch point after the reels stop: the name passed to GoTo picks
            // bonus, scatter, a respin or free spin state, or RegularSpin.
            NextProcessToBonus = AddTransition(NextProcess, Bonus);
            NextProcessToScatter = AddTransition(NextProcess, Scatter);
            NextProcessToStartReSpin = AddTransition(NextProcess, StartReSpin);
            NextProcessToLastReSpin = AddTransition(NextProcess, LastReSpin);
            NextProcessToReSpin = AddTransition(NextProcess, ReSpin);
            NextProcessToEndReSpin = AddTransition(NextProcess, EndReSpin);
            NextProcessToStartFreeSpin = AddTransition(NextProcess, StartFreeSpin);
            NextProcessToFreeSpin = AddTransition(NextProcess, FreeSpin);
            NextProcessToRegularSpin = AddTransition(NextProcess, RegularSpin);

            // From RegularSpin, GoTo(Idle) returns to Idle and GoTo(EndFreeSpin) closes a free
            // spin run. There is no direct link to MakeRequest: GoTo(MakeRequest) enters AutoSpin
            // instead, through the transition below.
            RegularSpinToIdle = AddTransition(RegularSpin, Idle);
            // Auto spins go on through AutoSpin, which asks for the next request.
            RegularSpinsToAutoSpins = AddTransition(RegularSpin, AutoSpin, ReelsStates.MakeRequest);
            RegularSpinToEndFreeSpin = AddTransition(RegularSpin, EndFreeSpin);
            // AutoSpin needs a second GoTo(MakeRequest) to start the request, or GoTo(Idle) to
            // return to Idle.
            AutoSpinsToMakeRequest = AddTransition(AutoSpin, MakeRequest);
            AutoSpinToIdle = AddTransition(AutoSpin, Idle);

            // Free spins loop from FreeSpin to MakeRequest and back through Stopping and
            // NextProcess; EndFreeSpin leaves to RegularSpin or straight to Idle.
            StartFreeSpinToFreeSpin = AddTransition(StartFreeSpin, FreeSpin);
            FreeSpinToMakeRequest = AddTransition(FreeSpin, MakeRequest);
            EndFreeSpinToRegularSpin = AddTransition(EndFreeSpin, RegularSpin);
            EndFreeSpinToIdle = AddTransition(EndFreeSpin, Idle);
            // FreeSpinRecovery, entered only from Idle, goes on into a request or hands over to
            // one of the respin entries.
            FreeSpinRecoveryToMakeRequest = AddTransition(FreeSpinRecovery, MakeRequest);
            FreeSpinRecoveryToStartReSpin = AddTransition(FreeSpinRecovery, StartReSpin);
            FreeSpinRecoveryToLastReSpin = AddTransition(FreeSpinRecovery, LastReSpin);
            FreeSpinRecoveryToReSpinRecovery = AddTransition(FreeSpinRecovery, ReSpinRecovery);

            // Respins loop through MakeRequest like free spins; EndReSpin can hand back to
            // FreeSpin, RegularSpin or Idle.
            StartReSpinToReSpin = AddTransition(StartReSpin, ReSpin);
            ReSpinToMakeRequest = AddTransition(ReSpin, MakeRequest);
            LastReSpinToMakeRequest = AddTransition(LastReSpin, MakeRequest);
            ReSpinRecoveryToMakeRequest = AddTransition(ReSpinRecovery, MakeRequest);
            EndReSpinToFreeSpin = AddTransition(EndReSpin, FreeSpin);
            EndReSpinToRegularSpin = AddTransition(EndReSpin, RegularSpin);
            EndReSpinToIdle = AddTransition(EndReSpin, Idle);

            // Scatter and Bonus can both rejoin NextProcess; Scatter can also start a request
            // directly, and Bonus can move on to Scatter.
            ScatterToNextProcess = AddTransition(Scatter, NextProcess);
            ScatterToMakeRequest = AddTransition(Scatter, MakeRequest);
            BonusToNextProcess = AddTransition(Bonus, NextProcess);
            BonusToScatter = AddTransition(Bonus, Scatter);
        }

        public StateMachine StateMachine { get; private set; }

        /// <summary>
        /// Wraps the id in a new State and registers it before returning it, so the property and
        /// the machine hold the same object.
        /// </summary>
        private State AddState(FastString id)
        {
            var state = new State { Id = id };
            StateMachine.AddState(state);
            return state;
        }

        /// <summary>
        /// The transition fires on the target's own id, so GoTo with the target's name moves along
        /// it.
        /// </summary>
        private AbstractTransition AddTransition(State source, State target)
        {
            return AddTransition(source, target, target.Id);
        }

        /// <summary>
        /// The event name is what GoTo must post; the transition is attached to the source, so it
        /// applies only while the source is the active state.
        /// </summary>
        private AbstractTransition AddTransition(State source, State target, FastString eventName)
        {
            var transition = new ParamEventTransition<FastString>(eventName, target);
            source.AddTransition(transition);
            return transition;
        }

        /// <summary>
        /// The result depends on the active state. For example, from MakeRequest,
        /// GoTo(ReelsStates.NextProcess) enters Stopping, not NextProcess, and
        /// GoTo(ReelsStates.Stopping) matches none of MakeRequest's transitions.
        /// </summary>
        public void GoTo(FastString state)
        {
            StateMachine.PostEvent(new ParamEvent<FastString>(state));
        }

        /// <summary>
        /// Only the first active state is checked; with no active state the result is false rather
        /// than an index error.
        /// </summary>
        public bool ActiveStateIs(FastString state)
        {
            var active = StateMachine.ActiveStates;
            return active.Count > 0 && active[0].Id == state;
        }

        /// <summary>
        /// Ends the first active state's enter action if there is one; with no active state or no
        /// enter action this does nothing.
        /// </summary>
        public void EndActiveState()
        {
            var active = StateMachine.ActiveStates;
            if (active.Count > 0 && active[0].EnterAction != null)
            {
                active[0].EnterAction.End();
            }
        }

        /// <summary>
        /// Plays the action along with the transition's animation.
        /// </summary>
        public void AddParallelAction(AbstractTransition transition, LazyAction action)
        {
            // The first action becomes the animation and each later one is wrapped together with
            // the existing animation, so adding a, b and c gives ParallelAction(ParallelAction(a,
            // b), c).
            transition.Animation = transition.Animation == null
                ? action
                : new ParallelAction(transition.Animation, action);
        }

        /// <summary>
        /// The states and transitions play their actions on the frame pulse given at creation, so a
        /// frame has nothing more to do here.
        /// </summary>
        public void Update(GameTime time)
        {
        }
    }
}
