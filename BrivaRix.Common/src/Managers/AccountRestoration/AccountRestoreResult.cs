/*
 * Outcomes of an account restore; Success is 0 and is the default.
 */
namespace BrivaRix.Common.Managers.AccountRestoration
{
    public enum AccountRestoreResult
    {
        Success,
        Invalid,
        Expired,
        SameDevice,
        WasUsed
    }
}
