/*
 * Be-social popup outcomes; Cancel is zero, the default value.
 */
namespace BrivaRix.Common.Screens.Popups
{
    public enum BeSocialPopupResult
    {
        Cancel,
        ConnectToFacebook,
        Why
    }
}
