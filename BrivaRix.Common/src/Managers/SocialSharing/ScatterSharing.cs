using Slots.Common.Authentication.SocialNetwork;

namespace BrivaRix.Common.Managers.SocialSharing
{
    /// <summary>
    /// Sharing for a scatter win in a machine; IconId is the zero-based scatter symbol.
    /// </summary>
    public class ScatterSharing : SharingBase
    {
        public ScatterSharing(long coins, int subgameId, int iconId, string gameName)
        {
            Coins = coins;
            SubgameId = subgameId;
            IconId = iconId;
            GameName = gameName;
        }

        public override SharingEvent Event => SharingEvent.Scatter;

        public override string Title => "Scatter win";

        public long Coins { get; private set; }

        public int SubgameId { get; private set; }

        public int IconId { get; private set; }

        public string GameName { get; private set; }
    }
}
