/*
 * Payments-funnel event whose type name comes from the caller. Its dialog name, cost and the two
 * flags are strings, filled in after construction.
 */
namespace Slots.Common.Analytics.EventStreaming.Events
{
    public class MonetizationDialogEvent : PaymentsFunnelEventBase
    {
        public string dialog_name;
        public string cost;
        public string is_success;
        public string is_accepted;

        public MonetizationDialogEvent(string eventType) : base(eventType)
        {
        }
    }
}
