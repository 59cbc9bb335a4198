/*
 * Shared bonus timing: time to the next bonus, the interval, a payer flag and a counter.
 */
namespace Slots.Common.Lobby.Model.Bonus.Info
{
    public class BonusInfo
    {
        public long timeToNextBonus { get; set; }
        public bool recentPayer { get; set; }
        public long interval { get; set; }
        public int specialBonusCounter { get; set; }
    }
}
