/*
 * Stream event "silent_login" with an elapsed time as a double and a client timestamp as a string,
 * both set by the constructor.
 */
using EventStreaming;

namespace Slots.Common.Analytics.EventStreaming.Events
{
    public class SilentLoginEvent : ESEventBase
    {
        public double elapsed_time;
        public string client_ts;

        public SilentLoginEvent(double elapsedTime, string clientTs) : base("silent_login")
        {
            elapsed_time = elapsedTime;
            client_ts = clientTs;
        }
    }
}
