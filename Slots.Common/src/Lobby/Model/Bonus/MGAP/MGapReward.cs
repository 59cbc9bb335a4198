/*
 * One reward: its coin amount, plus a type and value as strings.
 */
namespace Slots.Common.Lobby.Model.Bonus.MGAP
{
    public class MGapReward
    {
        public long coinsAmount { get; set; }
        public string rewardValue { get; set; }
        public string rewardType { get; set; }
    }
}
