using Slots.Common.Authentication.SocialNetwork;

namespace BrivaRix.Common.Managers.SocialSharing
{
    /// <summary>
    /// Something the player can share on the social network wall: which event it is and the title
    /// the success toast shows.
    /// </summary>
    public abstract class SharingBase
    {
        public abstract SharingEvent Event { get; }

        public abstract string Title { get; }
    }
}
