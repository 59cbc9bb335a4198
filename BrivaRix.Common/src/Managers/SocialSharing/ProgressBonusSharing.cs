/*
 * Holds a progressive-bonus share that names the subgame and the game. Both values are set once in
 * the constructor.
 */
using Slots.Common.Authentication.SocialNetwork;

namespace BrivaRix.Common.Managers.SocialSharing
{
    /// <summary>
    /// Sharing for a progressive bonus win in a machine.
    /// </summary>
    public class ProgressBonusSharing : SharingBase
    {
        public ProgressBonusSharing(int subgameId, long coins, string gameName)
        {
            SubgameId = subgameId;
            GameName = gameName;
        }

        public override SharingEvent Event => SharingEvent.ProgressBonus;

        public override string Title => "Progressive bonus";

        public int SubgameId { get; private set; }

        /// <summary>
        /// Game name carried with the share, set only by the constructor.
        /// </summary>
        public string GameName { get; private set; }
    }
}
