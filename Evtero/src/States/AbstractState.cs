/*
 * Base of the machine's states. It raises Entering, Entered and Exited around activation and may
 * run an EnterAction driven by a frame pulse. Enter marks the state active and starts that action
 * through an ActionActivator, listening for Done. When the action is done, or at once when there
 * is none, EnterActionDone runs, but only if the state is still active. Exit clears the active
 * flag and stops the action, and states without their own machine reach it through their parents.
 */
using System;
using System.Collections.Generic;
using Evtero.Actions;

namespace Evtero.States
{
    /// <summary>
    /// A state of a StateMachine. While active it runs its EnterAction, and its transitions are
    /// tested against the events posted to the machine.
    /// </summary>
    public abstract class AbstractState
    {
        public event Action Entering;
        public event Action Entered;
        public event Action Exited;

        protected AbstractState()
        {
        }

        protected AbstractState(State parent)
        {
            if (parent != null)
            {
                // AddChild also sets this state's Parent.
                parent.AddChild(this);
            }
        }

        public FastString Id { get; set; }

        public AbstractIntervalAction EnterAction { get; set; }

        public State Parent { get; internal set; }

        public StateMachine StateMachine
        {
            // Only the machine sets its own field; other states walk up their parents, giving null
            // when detached.
            get { return _stateMachine ?? (Parent != null ? Parent.StateMachine : null); }
            internal set { _stateMachine = value; }
        }

        public IList<AbstractTransition> Transitions
        {
            get { return _transitions; }
        }

        public bool IsActive { get; private set; }

        public void AddTransition(AbstractTransition transition)
        {
            // The machine fires only transitions whose SourceState is the state holding them.
            transition.SourceState = this;
            _transitions.Add(transition);
        }

        internal void Enter(IFramePulse framePulse)
        {
            // Entering handlers run while IsActive is still false; Entered runs after the action
            // is started.
            Raise(Entering);
            IsActive = true;
            if (EnterAction != null && framePulse != null)
            {
                _runningAction = EnterAction;
                _runningAction.Done += OnEnterActionDone;
                _enterActivator = new ActionActivator(framePulse, EnterAction);
                _enterActivator.Start();
            }
            Raise(Entered);
            if (EnterAction == null)
            {
                // With no action, completion comes right after Entered.
                OnEnterActionDone();
            }
        }

        internal void Exit()
        {
            IsActive = false;
            StopEnterAction();
            Raise(Exited);
        }

        /// <summary>
        /// Called while the state is active, once its EnterAction is done (at once when it has
        /// none).
        /// </summary>
        internal virtual void EnterActionDone()
        {
        }

        void OnEnterActionDone()
        {
            // Detaches and stops first, so EnterActionDone runs with no action attached.
            StopEnterAction();
            if (IsActive)
            {
                EnterActionDone();
            }
        }

        /// <summary>
        /// Both fields are cleared, so a second call, as from Exit after completion, does nothing.
        /// </summary>
        void StopEnterAction()
        {
            if (_runningAction != null)
            {
                _runningAction.Done -= OnEnterActionDone;
                _runningAction = null;
            }
            if (_enterActivator != null)
            {
                _enterActivator.Stop();
                _enterActivator = null;
            }
        }

        static void Raise(Action handler)
        {
            if (handler != null)
            {
                handler();
            }
        }

        public override string ToString()
        {
            return GetType().Name + " " + Id;
        }

        readonly List<AbstractTransition> _transitions = new List<AbstractTransition>();
        StateMachine _stateMachine;
        ActionActivator _enterActivator;
        AbstractIntervalAction _runningAction;
    }
}
