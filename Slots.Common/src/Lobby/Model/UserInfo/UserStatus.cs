/*
 * User status from the server, holding the balance as a double.
 */
namespace Slots.Common.Lobby.Model.UserInfo
{
    public class UserStatus
    {
        public double balance { get; set; }
    }
}
