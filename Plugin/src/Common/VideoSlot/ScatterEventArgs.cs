/*
 * Holds the details of a scatter win: a share flag, the game id, the win amount and the icon id.
 * The values are set by one of two constructors and can be written only from inside the class.
 */
using Slots.Common.Plugin.Model;

namespace Plugin.Common.VideoSlot
{
    public class ScatterEventArgs
    {
        public ScatterEventArgs(
            bool share,
            int gameId,
            long winAmount,
            int iconId)
        {
            Share = share;
            GameId = gameId;
            WinAmount = winAmount;
            IconId = iconId;
        }

        /// <summary>
        /// This overload leaves Share at its default of false.
        /// </summary>
        public ScatterEventArgs(            
            int gameId,
            long winAmount,
            int iconId)
        {            
            GameId = gameId;
            WinAmount = winAmount;
            IconId = iconId;
        }


        public bool Share { get; private set; }

        public int GameId { get; private set; }

        public long WinAmount { get; private set; }

        public int IconId { get; private set; }
    }
}
