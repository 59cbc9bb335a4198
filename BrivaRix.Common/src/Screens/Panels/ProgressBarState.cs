/*
 * Progress bar states; Default is zero and so the default value.
 */
namespace BrivaRix.Common.Screens.Panels
{
    public enum ProgressBarState
    {
        Default,
        HyperPower
    }
}
