using System;

namespace Plugin
{
    /// <summary>
    /// Raised when the player runs out of coins. FixBetEvent, when set, is called if the player
    /// chooses to play on with a bet the balance allows.
    /// </summary>
    public class BuyCoinsEventArgs : EventArgs
    {
        public EventHandler FixBetEvent { get; private set; }

        public BuyCoinsEventArgs(EventHandler fixBetEvent)
        {
            FixBetEvent = fixBetEvent;
        }
    }
}
