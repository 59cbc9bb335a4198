using System.Collections.Generic;
using System.Threading.Tasks;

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

        Task RequestNewPermissions(List<string> permissions);

        Task<bool> IsPermissionsGranted(List<string> permissions);

        /// <summary>
        /// The permissions of the list that are not granted yet.
        /// </summary>
        Task<List<string>> CheckPermissions(List<string> permissions);

        string GetUserAvatarUri(string snId, int width, int height);

        void LogFBEvent(string eventName);
    }
}
