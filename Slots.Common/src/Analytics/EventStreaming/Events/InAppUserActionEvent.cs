/*
 * Stream event "inapp_user_action" with a message id, a message type and a user action, all
 * strings set after construction.
 */
namespace Slots.Common.Analytics.EventStreaming.Events
{
    public class InAppUserActionEvent : PaymentsFunnelEventBase
    {
        public string message_id;
        public string message_type;
        public string user_action;

        public InAppUserActionEvent() : base("inapp_user_action")
        {
        }
    }
}
