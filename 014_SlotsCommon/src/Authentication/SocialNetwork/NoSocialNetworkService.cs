using System.Collections.Generic;
using System.Threading.Tasks;
using Slots.Common.Analytics;
using Slots.Common.Lobby.Model.Gifts;
using XLog;

namespace Slots.Common.Authentication.SocialNetwork
{
    /// <summary>
    /// Plain stand-in for the social network SDK: no social network sign-in is wired into this
    /// client, so nobody is signed in. Nothing is shared, no permission is granted, the friend
    /// lists are empty, and a sign-in, post, gift or invite fails with SocialNetworkException.
    /// </summary>
    public class NoSocialNetworkService : ISocialService
    {
        private static readonly Logger Log = LogManager.Default.GetLogger(typeof(NoSocialNetworkService).Name);

        private readonly SocialNetworkPermissions _permissions = new SocialNetworkPermissions
        {
            Friends = "friends",
            // The usual cap of receivers in one request to a social network.
            LimitForBatch = 50
        };

        public bool IsSharingActive
        {
            get { return false; }
        }

        public SocialNetworkPermissions AllPermissions
        {
            get { return _permissions; }
        }

        public bool IsPreSelectedAllFriends
        {
            get { return false; }
        }

        public bool IsSharingEnabled()
        {
            return false;
        }

        public Task<SocialNetworkUserInfo> Login()
        {
            return Task.FromException<SocialNetworkUserInfo>(new SocialNetworkException("Not signed in to a social network"));
        }

        /// <summary>
        /// Without a network to ask, the request grants nothing.
        /// </summary>
        public Task RequestNewPermissions(List<string> permissions)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Only an empty request is granted.
        /// </summary>
        public Task<bool> IsPermissionsGranted(List<string> permissions)
        {
            return Task.FromResult(permissions == null || permissions.Count == 0);
        }

        public Task<List<string>> CheckPermissions(List<string> permissions)
        {
            return Task.FromResult(permissions == null ? new List<string>() : new List<string>(permissions));
        }

        public string GetUserAvatarUri(string snId, int width, int height)
        {
            return string.Empty;
        }

        public void LogFBEvent(string eventName)
        {
            Log.Debug("Social network event '" + eventName + "' (no social network)");
        }

        public Task<SocialNetworkFriend[]> GetFriends()
        {
            return Task.FromResult(new SocialNetworkFriend[0]);
        }

        public Task<SocialNetworkFriend[]> GetInvitableFriends(int avatarWidth, int avatarHeight, List<string> excludedIds)
        {
            return Task.FromResult(new SocialNetworkFriend[0]);
        }

        public Task InviteToApp(string message, bool frictionless, string[] receiverIds)
        {
            return NotSignedIn();
        }

        public Task SendGift(CouponType giftType, string message, bool frictionless, string[] receiverIds)
        {
            return NotSignedIn();
        }

        public Task PostToWall(PostToWallParams postParams)
        {
            return NotSignedIn();
        }

        private static Task NotSignedIn()
        {
            return Task.FromException(new SocialNetworkException("Not signed in to a social network"));
        }
    }
}
