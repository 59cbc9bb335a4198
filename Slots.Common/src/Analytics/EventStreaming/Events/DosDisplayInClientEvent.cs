/*
 * An event named dos_display_in_client that carries the spin_ts value given by the caller.
 */
using EventStreaming;

namespace Slots.Common.Analytics.EventStreaming.Events
{
    public class DosDisplayInClientEvent : ESEventBase
    {
        public long spin_ts;

        public DosDisplayInClientEvent(long spinTs) : base("dos_display_in_client")
        {
            spin_ts = spinTs;
        }
    }
}
