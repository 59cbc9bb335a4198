/*
 * Holds what a bonus game win's post needs when the game supplies its own text and image. The
 * constructor copies all six arguments into properties that only the class can set. The event and
 * title match the standard bonus game sharing: SharingEvent.BonusGame and the same fixed title.
 */
using Slots.Common.Authentication.SocialNetwork;

namespace BrivaRix.Common.Managers.SocialSharing
{
    /// <summary>
    /// Sharing for a bonus game win with the game's own title, description and image name.
    /// </summary>
    public class CustomBonusGameSharing : SharingBase
    {
        /// <summary>
        /// Nothing is checked here; null or empty strings are stored exactly as given.
        /// </summary>
        public CustomBonusGameSharing(string gameName, long coins, int gameId, string postTitle, string description, string imageName)
        {
            GameName = gameName;
            Coins = coins;
            GameId = gameId;
            PostTitle = postTitle;
            Description = description;
            ImageName = imageName;
        }

        public override SharingEvent Event => SharingEvent.BonusGame;

        public override string Title => "Bonus game";

        public string GameName { get; private set; }

        public long Coins { get; private set; }

        public int GameId { get; private set; }

        public string PostTitle { get; private set; }

        public string Description { get; private set; }

        public string ImageName { get; private set; }
    }
}
