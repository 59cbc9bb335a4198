/*
 * Event data for the end of a scatter pick: a win flag, the amount and the server's mini-game
 * response, all set once in the constructor.
 */
using System;
using Slots.Common.Plugin.Model;

namespace Plugin.VideoSlot
{
    public class ScatterFinishedEventArgs : EventArgs
    {
        public long WinAmount { get; private set; }

        public Boolean IsWin { get; private set; }
        public ScatterMiniGameMessage Response { get; private set; }

        public ScatterFinishedEventArgs(bool isWin, long winAmount, ScatterMiniGameMessage response)
        {
            IsWin = isWin;
            WinAmount = winAmount;
            Response = response;
        }
    }
}
