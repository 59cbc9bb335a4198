/*
 * Three-state feature switch; Disable is 0, so default(FeatureStatus) is Disable.
 */
namespace BrivaRix.Common.FeaturesChecker
{
    public enum FeatureStatus
    {
        Disable = 0,
        DeveloperMode = 1,
        Enable = 2
    }
}
