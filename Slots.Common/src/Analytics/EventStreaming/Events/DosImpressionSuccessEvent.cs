/*
 * An event named dos_impression_success that carries the dos_token it was built with, unchanged.
 */
using EventStreaming;

namespace Slots.Common.Analytics.EventStreaming.Events
{
    public class DosImpressionSuccessEvent : ESEventBase
    {
        public string dos_token;

        public DosImpressionSuccessEvent(string dosToken) : base("dos_impression_success")
        {
            dos_token = dosToken;
        }
    }
}
