/*
 * An event named dos_user_bet_action_result. For one dos_token, user_action_id and round, it
 * records an int result_type plus coins_reward and cost as doubles. The constructor copies each
 * argument to the field of the matching name, using this. where a parameter shares the field's
 * name.
 */
using EventStreaming;

namespace Slots.Common.Analytics.EventStreaming.Events
{
    public class DosUserBetActionResultEvent : ESEventBase
    {
        public string dos_token;
        public int user_action_id;
        public int round;
        public int result_type;
        public double coins_reward;
        public double cost;

        public DosUserBetActionResultEvent(string dosToken, int userActionId, int round, int resultType, double coinsReward, double cost)
            : base("dos_user_bet_action_result")
        {
            dos_token = dosToken;
            user_action_id = userActionId;
            this.round = round;
            result_type = resultType;
            coins_reward = coinsReward;
            this.cost = cost;
        }
    }
}
