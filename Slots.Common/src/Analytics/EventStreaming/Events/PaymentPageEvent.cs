/*
 * Payments-funnel event whose type name comes from the caller. It carries the costs offered, the
 * selected cost and three flags, all as strings.
 */
namespace Slots.Common.Analytics.EventStreaming.Events
{
    public class PaymentPageEvent : PaymentsFunnelEventBase
    {
        public string costs;
        public string selected_cost;
        public string is_new_payment_page;
        public string background_loaded;
        public string has_purchased;

        public PaymentPageEvent(string eventType) : base(eventType)
        {
        }
    }
}
