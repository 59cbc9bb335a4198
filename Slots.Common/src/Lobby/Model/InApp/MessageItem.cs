/*
 * An in-app message as received: its id, enums for type, status, formation, action and action
 * data, plus an actionData string and a url.
 */
namespace Slots.Common.Lobby.Model.InApp
{
    public class MessageItem
    {
        public enum MessageType
        {
            OFFER,
            CUSTOM,
            PB_PLANNER_CHANGE,
            SALES_TIME_CHANGE,
            SITE_BUILDER,
            MCAMarketing
        }

        public enum MessageAction
        {
            /// <summary>
            /// Undefined is the 0 value, so an action that never gets set reads as Undefined.
            /// </summary>
            Undefined,
            OpenPaymentPage,
            SecondMessage,
            OpenLink,
            GetCoupon,
            GetEmailPermission
        }

        public enum MessageActionData
        {
            OpenPaymentPage
        }

        public enum MessageStatus
        {
            /// <summary>
            /// SCHEDULED is the only member and therefore the default of Status.
            /// </summary>
            SCHEDULED
        }

        public enum MessageFormation
        {
            /// <summary>
            /// TypeD is the only member and therefore the default of Formation.
            /// </summary>
            TypeD
        }

        public int messageId { get; set; }
        public MessageType Type { get; set; }
        public MessageStatus Status { get; set; }
        public MessageFormation Formation { get; set; }
        public MessageAction Action { get; set; }
        public MessageActionData ActionData { get; set; }
        /// <summary>
        /// Holds the action's payload as text, alongside the enum-typed ActionData above.
        /// </summary>
        public string actionData { get; set; }
        public string url { get; set; }
    }
}
