/*
 * Login outcome for a finished login. The constructor fixes the AuthenticationState, which cannot
 * be set later. The new-user and returning-user flags stay settable.
 */
using Slots.Common.Authentication.Flow;

namespace Slots.Common.Authentication.Model
{
    public class SuccessfullLoginResult : LoginFlowResult
    {
        public SuccessfullLoginResult(AuthenticationState authenticationState)
        {
            AuthenticationState = authenticationState;
        }

        public AuthenticationState AuthenticationState { get; private set; }
        public bool IsNewUser { get; set; }
        public bool IsReturningUser { get; set; }
    }
}
