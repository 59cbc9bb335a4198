using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Slots.Common.Analytics;
using Slots.Common.DeviceInfo;
using Slots.Common.Lobby.Model.Gifts;
using XLog;

namespace Slots.Common.Authentication.SocialNetwork
{
    /// <summary>
    /// Plain stand-in for the social network SDK (no SDK is wired into this client): a sign-in
    /// gives the profile of this device, its id the device's guid and its name the device's name.
    /// Once signed in, sharing is on, every permission is granted, posts, invites and gift notices
    /// are taken (nothing is sent anywhere), and the friends are the other profiles it has signed
    /// in, kept in memory. Before a sign-in, a post, gift or invite fails with SocialNetworkException.
    /// </summary>
    public class DeviceSocialNetworkService : ISocialService
    {
        private static readonly Logger Log = LogManager.Default.GetLogger(typeof(DeviceSocialNetworkService).Name);

        private readonly SocialNetworkPermissions _permissions = new SocialNetworkPermissions
        {
            Friends = "friends",
            // The usual cap of receivers in one request to a social network.
            LimitForBatch = 50
        };

        private readonly UserSettings _userSettings;
        private readonly IDeviceInfo _deviceInfo;
        private readonly Dictionary<string, SocialNetworkUserInfo> _profiles = new Dictionary<string, SocialNetworkUserInfo>();
        private SocialNetworkUserInfo _signedIn;

        public DeviceSocialNetworkService(UserSettings userSettings, IDeviceInfo deviceInfo)
        {
            _userSettings = userSettings;
            _deviceInfo = deviceInfo;
        }

        public bool IsSharingActive
        {
            get { return _signedIn != null; }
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
            return _signedIn != null;
        }

        public Task<SocialNetworkUserInfo> Login()
        {
            var id = _userSettings.Guid;
            SocialNetworkUserInfo profile;
            if (!_profiles.TryGetValue(id, out profile))
            {
                profile = new SocialNetworkUserInfo { Id = id, FirstName = _deviceInfo.DeviceName };
                _profiles[id] = profile;
            }
            _signedIn = profile;
            return Task.FromResult(profile);
        }

        /// <summary>
        /// Without a network to ask, the request changes nothing: a signed-in player has every permission.
        /// </summary>
        public Task RequestNewPermissions(List<string> permissions)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Before a sign-in, only an empty request is granted.
        /// </summary>
        public Task<bool> IsPermissionsGranted(List<string> permissions)
        {
            return Task.FromResult(_signedIn != null || permissions == null || permissions.Count == 0);
        }

        public Task<List<string>> CheckPermissions(List<string> permissions)
        {
            return Task.FromResult(_signedIn != null || permissions == null ? new List<string>() : new List<string>(permissions));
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
            var friends = _signedIn == null ? new SocialNetworkUserInfo[0] : _profiles.Values.Where(p => p != _signedIn).ToArray();
            return Task.FromResult(friends.Select(p => new SocialNetworkFriend(size => GetUserAvatarUri(p.Id, size.Width, size.Height))
            {
                Id = p.Id,
                Name = p.GetFullName()
            }).ToArray());
        }

        /// <summary>
        /// Every profile it knows plays the game already: nobody is left to invite.
        /// </summary>
        public Task<SocialNetworkFriend[]> GetInvitableFriends(int avatarWidth, int avatarHeight, List<string> excludedIds)
        {
            return Task.FromResult(new SocialNetworkFriend[0]);
        }

        public Task InviteToApp(string message, bool frictionless, string[] receiverIds)
        {
            return Taken();
        }

        public Task SendGift(CouponType giftType, string message, bool frictionless, string[] receiverIds)
        {
            return Taken();
        }

        public Task PostToWall(PostToWallParams postParams)
        {
            return Taken();
        }

        private Task Taken()
        {
            return _signedIn != null ? Task.CompletedTask : Task.FromException(new SocialNetworkException("Not signed in to a social network"));
        }
    }
}
