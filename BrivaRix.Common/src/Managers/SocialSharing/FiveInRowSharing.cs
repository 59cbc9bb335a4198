using Slots.Common.Authentication.SocialNetwork;

namespace BrivaRix.Common.Managers.SocialSharing
{
    /// <summary>
    /// Sharing for five symbols on an active payline; IconId is the zero-based symbol.
    /// </summary>
    public class FiveInRowSharing : SharingBase
    {
        public FiveInRowSharing(long coins, int subgameId, int iconId)
        {
            Coins = coins;
            SubgameId = subgameId;
            IconId = iconId;
        }

        public override SharingEvent Event => SharingEvent.FiveInRow;

        public override string Title => "5 in a row";

        public long Coins { get; private set; }

        public int SubgameId { get; private set; }

        public int IconId { get; private set; }
    }
}
