/*
 * Holds a scatter-win share that carries the machine's own title message and description. The
 * subgame id and both texts are set once in the constructor, and their private setters keep them
 * unchanged afterwards.
 */
using Slots.Common.Authentication.SocialNetwork;

namespace BrivaRix.Common.Managers.SocialSharing
{
    /// <summary>
    /// Sharing for a scatter win with the machine's own title and description.
    /// </summary>
    public class CustomScatterSharing : SharingBase
    {
        public CustomScatterSharing(int subgameId, string titleMessage, string description)
        {
            SubgameId = subgameId;
            TitleMessage = titleMessage;
            Description = description;
        }

        public override SharingEvent Event => SharingEvent.Scatter;

        /// <summary>
        /// This fixed text is what the success toast shows. The machine's own wording is held in
        /// TitleMessage.
        /// </summary>
        public override string Title => "Scatter win";

        public int SubgameId { get; private set; }

        public string TitleMessage { get; private set; }

        public string Description { get; private set; }
    }
}
