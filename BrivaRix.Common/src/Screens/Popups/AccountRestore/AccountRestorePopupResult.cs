/*
 * Account restore popup outcomes; Close is zero, the default value.
 */
namespace BrivaRix.Common.Screens.Popups.AccountRestore
{
    public enum AccountRestorePopupResult
    {
        Close,
        ReloginUsingSocialNetwork
    }
}
