/*
 * Authentication states. SuccessfullLoginResult records one of them for a finished login.
 */
namespace Slots.Common.Authentication.Flow
{
    public enum AuthenticationState
    {
        Undefined,
        None,
        NotAuthenticated,
        Guest,
        Registered,
        Standalone,
        Authenticated,
        SocialAuthenticated,
        LoggedIn,
        Local
    }
}
