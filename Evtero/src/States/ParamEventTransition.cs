/*
 * Matches events that are ParamEvent<T> or derived from it, and only when their parameter equals
 * the stored Param.
 */
using System;

using Evtero.Events;

namespace Evtero.States
{
    public class ParamEventTransition<T> : AbstractTransition where T : IEquatable<T>
    {
        public T Param { get; set; }

        public ParamEventTransition(T param, AbstractState targetState)
        {
            Param = param;
            TargetState = targetState;
        }

        protected override bool EventTest(Event e)
        {
            bool matches = false;
            // Events of any other type give null here, so they never match.
            ParamEvent<T> pe = e as ParamEvent<T>;
            if (pe != null)
            {
                // Calls Equals on the event's parameter, with the stored Param as the argument.
                matches = pe.Param.Equals(Param);
            }
            return matches;
        }
    }
}
