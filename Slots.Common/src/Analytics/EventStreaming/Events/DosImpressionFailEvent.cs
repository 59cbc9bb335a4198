/*
 * An event named dos_impression_fail that carries the dos_token it was built with.
 */
using EventStreaming;

namespace Slots.Common.Analytics.EventStreaming.Events
{
    public class DosImpressionFailEvent : ESEventBase
    {
        public string dos_token;

        public DosImpressionFailEvent(string dosToken) : base("dos_impression_fail")
        {
            dos_token = dosToken;
        }
    }
}
