/*
 * Carries a promotion win to share on the wall: the subgame id, the post title and the
 * description, together with the promo event and a fixed toast title.
 */
using Slots.Common.Authentication.SocialNetwork;

namespace BrivaRix.Common.Managers.SocialSharing
{
    /// <summary>
    /// Sharing for a promotion win; Description takes the player's first name as {0}.
    /// </summary>
    public class PromoSharing : SharingBase
    {
        public PromoSharing(int subgameId, string gameName, string postTitle, string description)
        {
            SubgameId = subgameId;
            PostTitle = postTitle;
            Description = description;
        }

        public override SharingEvent Event => SharingEvent.Promo;

        /// <summary>
        /// The success toast shows this text once the win has been shared.
        /// </summary>
        public override string Title => "Promo win";

        public int SubgameId { get; private set; }

        public string PostTitle { get; private set; }

        public string Description { get; private set; }
    }
}
