/*
 * Status tiers run from Bronze = 1 to BlackDiamond = 7, so a zero default matches no tier.
 */
namespace BrivaRix.Common.Managers.TotalRewardSocial
{
    public enum TrsStatusType
    {
        Bronze = 1,
        Silver,
        Gold,
        Platinum,
        Diamond,
        RoyalDiamond,
        BlackDiamond,
    }
}
