/*
 * Holds a mega-win share for one subgame. It also records whether the machine's own image should
 * be posted, together with the machine-supplied heading and description. All values are set in the
 * constructor, and the setters are private.
 */
using Slots.Common.Authentication.SocialNetwork;

namespace BrivaRix.Common.Managers.SocialSharing
{
    /// <summary>
    /// Sharing for a mega win; with IsCustomImage the machine's own mega-win image is posted.
    /// </summary>
    public class MegaWinSharing : SharingBase
    {
        public MegaWinSharing(int subgameId, long coins, bool isCustomImage, string titleSharing, string description)
        {
            SubgameId = subgameId;
            IsCustomImage = isCustomImage;
            TitleSharing = titleSharing;
            Description = description;
        }

        public override SharingEvent Event => SharingEvent.MegaWin;

        public override string Title => "Mega win";

        public int SubgameId { get; private set; }

        public bool IsCustomImage { get; private set; }

        /// <summary>
        /// This is the machine-supplied heading, and it is kept apart from the fixed Title that the
        /// toast shows.
        /// </summary>
        public string TitleSharing { get; private set; }

        public string Description { get; private set; }
    }
}
