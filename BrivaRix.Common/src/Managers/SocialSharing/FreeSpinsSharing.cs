using Slots.Common.Authentication.SocialNetwork;

namespace BrivaRix.Common.Managers.SocialSharing
{
    /// <summary>
    /// Sharing of free spins: sent to friends as a gift instead of a wall post.
    /// </summary>
    public class FreeSpinsSharing : SharingBase
    {
        public override SharingEvent Event => SharingEvent.FreeSpins;

        public override string Title => "Free spins";
    }
}
