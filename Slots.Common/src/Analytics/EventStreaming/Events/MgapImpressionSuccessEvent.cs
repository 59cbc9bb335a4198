/*
 * Stream event "mgap_impression_success" for one transaction, with the offer id and offer type it
 * names. The constructor sets all three fields.
 */
using EventStreaming;

namespace Slots.Common.Analytics.EventStreaming.Events
{
    public class MgapImpressionSuccessEvent : ESEventBase
    {
        public long transaction_id;
        public string offer_id;
        public string offer_type;

        public MgapImpressionSuccessEvent(long transactionId, string offerId, string offerType) : base("mgap_impression_success")
        {
            transaction_id = transactionId;
            offer_id = offerId;
            offer_type = offerType;
        }
    }
}
