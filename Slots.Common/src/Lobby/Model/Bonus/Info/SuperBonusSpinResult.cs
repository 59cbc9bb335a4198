/*
 * Outcome of one super bonus spin: the bonus id, the multiplier and win ids, the bonus and
 * multiplier segments, a first-time flag, and the mega bonus and total amounts.
 */
using System.Collections.Generic;

namespace Slots.Common.Lobby.Model.Bonus.Info
{
    public class SuperBonusSpinResult
    {
        public long bonusId { get; set; }
        public int multiplierId { get; set; }
        public int winId { get; set; }
        public List<BonusSegment> bonusSegments { get; set; }
        public List<int> multiplierSegments { get; set; }
        public bool firstTimeSuperBonus { get; set; }
        public double megaBonusAmount { get; set; }
        public double totalAmount { get; set; }
    }
}
