using Slots.Common.Authentication.SocialNetwork;

namespace BrivaRix.Common.Managers.SocialSharing
{
    /// <summary>
    /// Sharing for a daily bonus wheel win; BonusAmount is the coin count in the wall post.
    /// </summary>
    public class DailyBonusSharing : SharingBase
    {
        public DailyBonusSharing(long bonusAmount)
        {
            BonusAmount = bonusAmount;
        }

        public override SharingEvent Event => SharingEvent.DailyBonus;

        public override string Title => "Daily bonus";

        public long BonusAmount { get; private set; }
    }
}
