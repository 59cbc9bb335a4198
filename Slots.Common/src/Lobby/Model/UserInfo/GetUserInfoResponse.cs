/*
 * Server reply bundling the user's info, level and status.
 */
namespace Slots.Common.Lobby.Model.UserInfo
{
    public class GetUserInfoResponse
    {
        public UserInfo userInfo { get; set; }
        public UserLevel userLevel { get; set; }
        public UserStatus userStatus { get; set; }
    }
}
