using System;
using Evtero.Actions;
using Evtero.Events;

namespace Evtero.States
{
    /// <summary>
    /// Leads from its SourceState to TargetState when EventTest accepts a posted event. The
    /// Animation, if any, plays between leaving the source and entering the target.
    /// </summary>
    public abstract class AbstractTransition
    {
        public event Action<Event> Triggered;
        public event Action Finished;

        /// <summary>
        /// Set by AbstractState.AddTransition; a transition whose SourceState is not the state
        /// holding it never fires.
        /// </summary>
        public AbstractState SourceState { get; set; }

        public AbstractState TargetState { get; set; }

        public AbstractIntervalAction Animation { get; set; }

        public StateMachine StateMachine
        {
            get { return SourceState != null ? SourceState.StateMachine : null; }
        }

        protected abstract bool EventTest(Event e);

        internal bool Test(Event e)
        {
            return EventTest(e);
        }

        internal void OnTriggered(Event e)
        {
            var handler = Triggered;
            if (handler != null)
            {
                handler(e);
            }
        }

        internal void OnFinished()
        {
            var handler = Finished;
            if (handler != null)
            {
                handler();
            }
        }
    }
}
