/*
 * Call-to-rate popup outcomes; Later is zero, the default value.
 */
namespace BrivaRix.Common.Screens.Popups
{
    public enum CallToRatePopupResult
    {
        Later,
        RateNow,
        No
    }
}
