using System.Collections.Generic;
using System.Threading.Tasks;
using Slots.Common.Lobby.Model.Gifts;

namespace Slots.Common.Authentication.SocialNetwork
{
    /// <summary>
    /// The social network the player signs in with: sharing, permissions, avatars and events.
    /// </summary>
    public interface ISocialService
    {
        /// <summary>
        /// True when a share is offered checked by default.
        /// </summary>
        bool IsSharingActive { get; }

        bool IsSharingEnabled();

        /// <summary>
        /// Signs the player in to the network and gives their profile; fails with
        /// SocialNetworkException when nobody signs in.
        /// </summary>
        Task<SocialNetworkUserInfo> Login();

        Task RequestNewPermissions(List<string> permissions);

        Task<bool> IsPermissionsGranted(List<string> permissions);

        /// <summary>
        /// The permissions of the list that are not granted yet.
        /// </summary>
        Task<List<string>> CheckPermissions(List<string> permissions);

        string GetUserAvatarUri(string snId, int width, int height);

        void LogFBEvent(string eventName);

        /// <summary>
        /// The network's permission names and per-request limits.
        /// </summary>
        SocialNetworkPermissions AllPermissions { get; }

        /// <summary>
        /// True when the friend pickers start with every friend checked.
        /// </summary>
        bool IsPreSelectedAllFriends { get; }

        /// <summary>
        /// The player's friends who play the game.
        /// </summary>
        Task<SocialNetworkFriend[]> GetFriends();

        /// <summary>
        /// Friends who can be invited to the game, leaving out the ids already invited.
        /// </summary>
        Task<SocialNetworkFriend[]> GetInvitableFriends(int avatarWidth, int avatarHeight, List<string> excludedIds);

        Task InviteToApp(string message, bool frictionless, string[] receiverIds);

        /// <summary>
        /// Tells the receivers on the network that a gift of the type waits for them.
        /// </summary>
        Task SendGift(CouponType giftType, string message, bool frictionless, string[] receiverIds);

        Task PostToWall(PostToWallParams postParams);
    }
}
