/*
 * Message that carries the new SessionInfo. It is set once in the constructor and is read-only to
 * everyone else.
 */
using Slots.Common.Lobby.Model.UserInfo;

namespace Slots.Common.Authentication
{
    public class AuthenticationSessionChangedEvent
    {
        public AuthenticationSessionChangedEvent(SessionInfo sessionInfo)
        {
            SessionInfo = sessionInfo;
        }

        public SessionInfo SessionInfo { get; private set; }
    }
}
