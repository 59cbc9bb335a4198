/*
 * Payments-funnel event "user_buy_action" with a source, an application state and a platform, all
 * strings set after construction.
 */
namespace Slots.Common.Analytics.EventStreaming.Events
{
    public class UserBuyActionEvent : PaymentsFunnelEventBase
    {
        public string buy_action_source;
        public string application_state;
        public string platform;

        public UserBuyActionEvent() : base("user_buy_action")
        {
        }
    }
}
