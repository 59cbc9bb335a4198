/*
 * Stream event "mgap_impression_user_action"-style record named "mgap_user_action" that pairs a
 * transaction id with the player's action, given as an MgapUserActionType.
 */
using EventStreaming;
using Slots.Common.Lobby.Model.Bonus.MGAP;

namespace Slots.Common.Analytics.EventStreaming.Events
{
    public class MgapUserActionEvent : ESEventBase
    {
        public long transaction_id;
        public string user_action;

        public MgapUserActionEvent(long transactionId, MgapUserActionType userAction) : base("mgap_user_action")
        {
            transaction_id = transactionId;
            // Holds the enum member's name, not its number, so renaming a member changes what is
            // posted.
            user_action = userAction.ToString();
        }
    }
}
