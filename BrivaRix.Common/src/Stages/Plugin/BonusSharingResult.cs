/*
 * Outcome of sharing a bonus: canceled, shared, or relogined to social network.
 */
namespace BrivaRix.Common.Stages.Plugin
{
    public enum BonusSharingResult
    {
        Canceled,
        Shared,
        ReloginedToSocialNetwork
    }
}
