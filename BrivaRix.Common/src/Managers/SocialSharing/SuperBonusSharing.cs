/*
 * Carries a super bonus coin amount as a sharing whose Event is SuperBonus, and the sharing
 * service formats that amount into its wall post description.
 */
using Slots.Common.Authentication.SocialNetwork;

namespace BrivaRix.Common.Managers.SocialSharing
{
    public class SuperBonusSharing : SharingBase
    {
        public SuperBonusSharing(long bonusAmount)
        {
            BonusAmount = bonusAmount;
        }

        public override SharingEvent Event => SharingEvent.SuperBonus;

        public override string Title => "Super bonus";

        public long BonusAmount { get; private set; }
    }
}
