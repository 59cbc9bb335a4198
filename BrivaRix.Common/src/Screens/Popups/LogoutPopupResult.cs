/*
 * Logout popup outcomes; Cancel is zero, the default value.
 */
namespace BrivaRix.Common.Screens.Popups
{
    public enum LogoutPopupResult
    {
        Cancel,
        Logout
    }
}
