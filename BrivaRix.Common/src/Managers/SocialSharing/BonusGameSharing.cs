using Slots.Common.Authentication.SocialNetwork;

namespace BrivaRix.Common.Managers.SocialSharing
{
    /// <summary>
    /// Sharing for a bonus game win with the standard text; GameId picks the mini-game image.
    /// </summary>
    public class BonusGameSharing : SharingBase
    {
        public BonusGameSharing(string gameName, long coins, int gameId)
        {
            GameName = gameName;
            Coins = coins;
            GameId = gameId;
        }

        public override SharingEvent Event => SharingEvent.BonusGame;

        public override string Title => "Bonus game";

        public string GameName { get; private set; }

        public long Coins { get; private set; }

        public int GameId { get; private set; }
    }
}
