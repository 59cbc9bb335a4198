/*
 * Stream event "mgap_impression_fail" that holds a transaction id and a reason string, both set
 * only through the constructor.
 */
using EventStreaming;

namespace Slots.Common.Analytics.EventStreaming.Events
{
    public class MgapImpressionFailEvent : ESEventBase
    {
        public long transaction_id;
        public string reason;

        public MgapImpressionFailEvent(long transactionId, string reason) : base("mgap_impression_fail")
        {
            transaction_id = transactionId;
            this.reason = reason;
        }
    }
}
