/*
 * Stream event "reconnection" with an elapsed time as a double and a client timestamp as a string,
 * both set by the constructor.
 */
using EventStreaming;

namespace Slots.Common.Analytics.EventStreaming.Events
{
    public class ReconnectionEvent : ESEventBase
    {
        public double elapsed_time;
        public string client_ts;

        public ReconnectionEvent(double elapsedTime, string clientTs) : base("reconnection")
        {
            elapsed_time = elapsedTime;
            client_ts = clientTs;
        }
    }
}
