/*
 * Message holding the GetUserInfoResponse passed to its constructor, exposed read-only.
 */
using Slots.Common.Lobby.Model.UserInfo;

namespace Slots.Common.Events
{
    public class UserInfoLoadedEvent
    {
        public UserInfoLoadedEvent(GetUserInfoResponse response)
        {
            Response = response;
        }

        public GetUserInfoResponse Response { get; private set; }
    }
}
