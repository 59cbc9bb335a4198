namespace Slots.Common.Authentication.Model
{
    public class LoginResponse
    {
        /// <summary>
        /// 0, or 1 when a newer client may be installed, 2 when it must be.
        /// </summary>
        public int errorCode { get; set; }
        public Slots.Common.Lobby.Model.UserInfo.SessionInfo sessionInfo { get; set; }
        public bool isNewUser { get; set; }

        /// <summary>
        /// Set when the device's own account differs from the one logged in to and can join it.
        /// </summary>
        public MergeResultInfo mergeResultInfo { get; set; }
    }
}
