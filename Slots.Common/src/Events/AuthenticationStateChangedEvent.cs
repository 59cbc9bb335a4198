/*
 * Message object holding the authentication state it was built with; code outside the class can't
 * change it.
 */
using Slots.Common.Authentication.Flow;

namespace Slots.Common.Events
{
    public class AuthenticationStateChangedEvent
    {
        public AuthenticationStateChangedEvent(AuthenticationState authenticationState)
        {
            AuthenticationState = authenticationState;
        }

        public AuthenticationState AuthenticationState { get; private set; }
    }
}
