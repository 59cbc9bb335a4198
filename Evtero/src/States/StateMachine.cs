using System;
using System.Collections.Generic;
using Evtero.Actions;
using Evtero.Events;

namespace Evtero.States
{
    /// <summary>
    /// Runs states on posted events. Events are handled one at a time in the order posted: an
    /// event posted while another is handled, or while a transition animation plays, waits its
    /// turn. For an event the active states are tried innermost first, and within a state its
    /// transitions in the order added; the first transition that accepts the event fires and the
    /// event is used up. An event no transition accepts is dropped.
    /// A machine is itself the composite state that holds its top-level states: its
    /// StateMachine is itself, and entering a top-level FinalState finishes it.
    /// </summary>
    public class StateMachine : State
    {
        /// <summary>
        /// Raised for each event as it is posted, before it is handled.
        /// </summary>
        public event Action<Event> EventPosted;

        public StateMachine(IFramePulse framePulse)
        {
            _framePulse = framePulse;
            StateMachine = this;
        }

        /// <summary>
        /// Innermost active state first, then its parents.
        /// </summary>
        public IList<AbstractState> ActiveStates
        {
            get { return _activeStates; }
        }

        public bool IsRunning { get; private set; }

        /// <summary>
        /// Adds a top-level state.
        /// </summary>
        public void AddState(AbstractState state)
        {
            AddChild(state);
        }

        public AbstractState FindStateById(FastString id)
        {
            return FindStateById<AbstractState>(id);
        }

        public T FindStateById<T>(FastString id) where T : AbstractState
        {
            return Find<T>(Children, id);
        }

        /// <summary>
        /// Every state of the id and type, in the order FindStateById searches them.
        /// </summary>
        public List<T> FindAllStatesById<T>(FastString id) where T : AbstractState
        {
            var result = new List<T>();
            FindAll(Children, id, result);
            return result;
        }

        static void FindAll<T>(IList<AbstractState> states, FastString id, List<T> result) where T : AbstractState
        {
            for (int i = 0; i < states.Count; i++)
            {
                var state = states[i];
                var found = state as T;
                if (found != null && state.Id == id)
                {
                    result.Add(found);
                }
                var composite = state as State;
                if (composite != null)
                {
                    FindAll(composite.Children, id, result);
                }
            }
        }

        static T Find<T>(IList<AbstractState> states, FastString id) where T : AbstractState
        {
            for (int i = 0; i < states.Count; i++)
            {
                var state = states[i];
                var found = state as T;
                if (found != null && state.Id == id)
                {
                    return found;
                }
                var composite = state as State;
                if (composite != null)
                {
                    found = Find<T>(composite.Children, id);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        public void Start()
        {
            if (IsRunning)
            {
                return;
            }
            IsRunning = true;
            _busy = true;
            if (InitialState != null)
            {
                EnterState(InitialState);
            }
            _busy = false;
            ProcessQueue();
        }

        /// <summary>
        /// Leaves the active states (innermost first), stops a playing transition and drops the
        /// waiting events.
        /// </summary>
        public void Stop()
        {
            if (_transitionActivator != null)
            {
                _transitionActivator.Stop();
                _transitionActivator = null;
            }
            if (_pendingAnimation != null)
            {
                _pendingAnimation.Done -= OnAnimationDone;
                _pendingAnimation = null;
            }
            _pendingTransition = null;
            _queue.Clear();
            while (_activeStates.Count > 0)
            {
                var state = _activeStates[0];
                _activeStates.RemoveAt(0);
                state.Exit();
            }
            _busy = false;
            IsRunning = false;
        }

        public void PostEvent(Event e)
        {
            var posted = EventPosted;
            if (posted != null)
            {
                posted(e);
            }
            _queue.Enqueue(e);
            ProcessQueue();
        }

        void ProcessQueue()
        {
            while (!_busy && IsRunning && _queue.Count > 0)
            {
                _busy = true;
                var e = _queue.Dequeue();
                var transition = FindTransition(e);
                if (transition != null)
                {
                    Fire(transition, e);
                }
                else
                {
                    _busy = false;
                }
            }
        }

        AbstractTransition FindTransition(Event e)
        {
            var active = _activeStates.ToArray();
            foreach (var state in active)
            {
                var transitions = state.Transitions;
                for (int i = 0; i < transitions.Count; i++)
                {
                    var transition = transitions[i];
                    if (transition.SourceState == state && transition.Test(e))
                    {
                        return transition;
                    }
                }
            }
            return null;
        }

        void Fire(AbstractTransition transition, Event e)
        {
            transition.OnTriggered(e);

            // Leave the source state and every state active inside it.
            var source = transition.SourceState;
            while (_activeStates.Count > 0)
            {
                var state = _activeStates[0];
                _activeStates.RemoveAt(0);
                state.Exit();
                if (state == source)
                {
                    break;
                }
            }

            var animation = transition.Animation;
            if (animation != null && _framePulse != null)
            {
                _pendingTransition = transition;
                _pendingAnimation = animation;
                animation.Done += OnAnimationDone;
                _transitionActivator = new ActionActivator(_framePulse, animation);
                _transitionActivator.Start();
            }
            else
            {
                Complete(transition);
            }
        }

        void OnAnimationDone()
        {
            var transition = _pendingTransition;
            if (transition == null)
            {
                return;
            }
            _pendingTransition = null;
            _pendingAnimation.Done -= OnAnimationDone;
            _pendingAnimation = null;
            _transitionActivator = null;
            Complete(transition);
            ProcessQueue();
        }

        void Complete(AbstractTransition transition)
        {
            transition.OnFinished();
            if (transition.TargetState != null)
            {
                EnterState(transition.TargetState);
            }
            _busy = false;
        }

        /// <summary>
        /// Enters the parents of the state that are not active yet (outermost first), the state,
        /// then down its initial states.
        /// </summary>
        void EnterState(AbstractState state)
        {
            var chain = new List<AbstractState>();
            for (var s = state.Parent; s != null && s != this && !s.IsActive; s = s.Parent)
            {
                chain.Insert(0, s);
            }
            chain.Add(state);
            var composite = state as State;
            while (composite != null && composite.InitialState != null)
            {
                chain.Add(composite.InitialState);
                composite = composite.InitialState as State;
            }

            foreach (var s in chain)
            {
                _activeStates.Insert(0, s);
                s.Enter(_framePulse);
                if (s is FinalState && s.Parent != null)
                {
                    s.Parent.OnFinished();
                }
            }
        }

        readonly IFramePulse _framePulse;
        readonly List<AbstractState> _activeStates = new List<AbstractState>();
        readonly Queue<Event> _queue = new Queue<Event>();
        AbstractTransition _pendingTransition;
        AbstractIntervalAction _pendingAnimation;
        ActionActivator _transitionActivator;
        bool _busy;
    }
}
