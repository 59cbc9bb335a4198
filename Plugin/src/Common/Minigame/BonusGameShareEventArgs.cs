/*
 * Immutable data describing a bonus win to share. The short constructor sets the Default share
 * type, and the long one chains to it, then switches to Custom and fills in the title, description
 * and image name.
 */
namespace Plugin.Common.Minigame
{
    public class BonusGameShareEventArgs
    {
        public BonusGameShareEventArgs(long winAmount, int gameId)
        {
            WinAmount = winAmount;
            GameId = gameId;
            BonusShareType = BonusShareType.Default;
        }

        public BonusGameShareEventArgs(long winAmount, int gameId, string title, string description, string imageName)
            : this(winAmount, gameId)
        {
            // Runs after the chained constructor, so it overwrites Default; with the short
            // constructor the three text fields stay null.
            BonusShareType = BonusShareType.Custom;
            Description = description;
            PostTitle = title;
            ImageName = imageName;
        }

        public BonusShareType BonusShareType { get; private set; }
        public long WinAmount { get; private set; }
        public int GameId { get; private set; }
        public string Description { get; private set; }
        public string PostTitle { get; private set; }
        public string ImageName { get; private set; }
    }
}
