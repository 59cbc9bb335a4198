/*
 * An event named dos_user_bet_action that carries the dos_token, bet_action_id and round, each
 * copied unchanged from the constructor's arguments into public fields.
 */
using EventStreaming;

namespace Slots.Common.Analytics.EventStreaming.Events
{
    public class DosUserBetActionEvent : ESEventBase
    {
        public string dos_token;
        public int bet_action_id;
        public int round;

        public DosUserBetActionEvent(string dosToken, int betActionId, int round) : base("dos_user_bet_action")
        {
            dos_token = dosToken;
            bet_action_id = betActionId;
            this.round = round;
        }
    }
}
