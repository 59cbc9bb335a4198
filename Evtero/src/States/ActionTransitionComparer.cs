/*
 * Compares action transitions by sender, using ==, and by action name, so they can serve as keys
 * in hash-based collections.
 */
using System;
using System.Collections.Generic;

using Evtero.Events;

namespace Evtero.States
{
    public class ActionTransitionComparer : IEqualityComparer<ActionTransition>
    {
        public bool Equals(ActionTransition x, ActionTransition y)
        {
            return x.Sender == y.Sender && String.Equals(x.ActionName, y.ActionName);
        }

        public int GetHashCode(ActionTransition obj)
        {
            // XORs the sender and name hashes, so transitions that Equals treats as equal get the
            // same hash.
            return obj.Sender.GetHashCode() ^ obj.ActionName.GetHashCode();
        }

    }
}
