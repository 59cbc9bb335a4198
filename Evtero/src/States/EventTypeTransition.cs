/*
 * Fires a transition to its target state only for events whose runtime type is exactly T; events
 * of subclasses of T do not match.
 */
using Evtero.Events;

namespace Evtero.States
{
    public class EventTypeTransition<T> : AbstractTransition where T : Event
    {
        public EventTypeTransition(AbstractState targetState)
        {
            TargetState = targetState;
        }

        protected override bool EventTest(Event e)
        {
            return e.GetType() == typeof(T);
        }
    }
}
