/*
 * Holds the details of a free-spins result: whether to share it, the game id, the win amount and
 * the rate status. All four are set in the constructor and can be written only from inside the
 * class.
 */
using Slots.Common.Plugin.Model;

namespace Plugin.Common.VideoSlot
{
    public class FreeSpinsEventArgs
    {
        public FreeSpinsEventArgs(
            bool share,
            int gameId,
            long winAmount,            
            RateStatus rateStatus)
        {
            Share = share;
            GameId = gameId;
            WinAmount = winAmount;
            RateStatus = rateStatus;
        }

        public bool Share {get; private set;}

        public int GameId {get; private set;}

        public long WinAmount {get; private set;}

        public RateStatus RateStatus {get; private set;}
    }
}
