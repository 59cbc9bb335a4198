/*
 * InvalidEmail is 0, so default(SendTokenResult) is InvalidEmail, not Success.
 */
namespace BrivaRix.Common.Managers.AccountRestoration
{
    public enum SendTokenResult
    {
        InvalidEmail,
        Success
    }
}
