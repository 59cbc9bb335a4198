using Slots.Common.Lobby.Model.Games;

namespace Plugin.Common.Slot
{
    /// <summary>
    /// The end of a round as the stage hands it to the slot when it returns to normal mode.
    /// </summary>
    public class SlotEndRoundParams
    {
        public GameFeature bet;
        public bool isFreespinRound;
        public long rewardAmount;
        public long roundId;
        public long totalWinAmount;
    }
}
