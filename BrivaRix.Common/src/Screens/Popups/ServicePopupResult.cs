/*
 * Service popup outcomes; Close is zero, the default value.
 */
namespace BrivaRix.Common.Screens.Popups
{
    public enum ServicePopupResult
    {
        Close,
        ResetApp
    }
}
