/*
 * Merge popup outcomes; LoginWithoutMerge is zero, the default value.
 */
namespace BrivaRix.Common.Screens.Popups.Merge
{
    public enum MergePopupResult
    {
        LoginWithoutMerge,
        Merge
    }
}
