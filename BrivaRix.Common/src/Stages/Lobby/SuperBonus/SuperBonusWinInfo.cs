/*
 * Describes a super bonus win: segment ids for amount and multiplier, their values, the totals,
 * and whether to show an info popup.
 */
namespace BrivaRix.Common.Stages.Lobby.SuperBonus
{
    public class SuperBonusWinInfo
    {
        public int AmountSegmentId { get; set; }
        public int MultiplierSegmentId { get; set; }
        public long TotalWinAmount { get; set; }
        public long SuperBonusAmount { get; set; }
        public int Amount { get; set; }
        public int Multiplier { get; set; }
        public bool ShowInfoPopup { get; set; }
    }
}
