/*
 * A lose type with its coin reward and a reward value string.
 */
namespace Slots.Common.Lobby.Model.DOS
{
    public class LoseOption
    {
        public string loseType { get; set; }
        public long coinsReward { get; set; }
        public string rewardValue { get; set; }
    }
}
