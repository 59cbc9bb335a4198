/*
 * Carries the game name and subgame id of a contest win for sharing; the overrides fix the event
 * to SharingEvent.ContestWin and the title to the same text for every instance.
 */
using Slots.Common.Authentication.SocialNetwork;

namespace BrivaRix.Common.Managers.SocialSharing
{
    /// <summary>
    /// Sharing for winning a contest in a machine.
    /// </summary>
    public class ContestWinSharing : SharingBase
    {
        public ContestWinSharing(string gameName, int subgameId)
        {
            GameName = gameName;
            SubgameId = subgameId;
        }

        public override SharingEvent Event => SharingEvent.ContestWin;

        public override string Title => "Contest win";

        public string GameName { get; private set; }

        public int SubgameId { get; private set; }
    }
}
