/*
 * Session identity: the user's db id, sn id, session id and a paying flag.
 */
namespace Slots.Common.Lobby.Model.UserInfo
{
    public class SessionInfo
    {
        public long userDbId { get; set; }
        public string sessionId { get; set; }
        public string userSnId { get; set; }
        public bool payingUser { get; set; }
    }
}
