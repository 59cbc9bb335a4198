using System;
using System.Threading;

namespace Slots.Common.Analytics.EventStreaming
{
    public class EventStreamWritersFactory : IEventStreamWritersFactory
    {
        private static long _lastTranFunnelId = DateTime.UtcNow.Ticks;

        public IEventStreamPaymentsWriter CreatePaymentsWriter(ulong? tranFunnelId)
        {
            return new EventStreamPaymentsWriter(tranFunnelId);
        }

        /// <summary>
        /// Funnel ids grow from the start time's ticks, so they stay unique across runs.
        /// </summary>
        public IEventStreamPaymentsWriter CreatePaymentsWriterWithNewTranFunnelId()
        {
            return new EventStreamPaymentsWriter((ulong)Interlocked.Increment(ref _lastTranFunnelId));
        }
    }
}
