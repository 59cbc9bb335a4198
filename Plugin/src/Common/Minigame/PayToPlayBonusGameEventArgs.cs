/*
 * Event data for replaying a bonus game as a paid game, holding the win, sub-game id, initial bet,
 * start parameters and a callback that shows the finish popup.
 */
using System;
using Plugin.MiniGame;

namespace Plugin.Common.Minigame
{
    public class PayToPlayBonusGameEventArgs : EventArgs
    {
        public double WinAmount { get; private set; }
        public int SubGameId { get; private set; }
        public double InitialBet { get; private set; }
        public StartParams StartParams { get; private set; }
        public Action ShowFinishPopup { get; private set; }

        public PayToPlayBonusGameEventArgs(int subGameId, double initialBet, double winAmount, StartParams startParams, Action showFinishPopup)
        {
            WinAmount = winAmount;
            SubGameId = subGameId;
            InitialBet = initialBet;
            StartParams = startParams;
            // StartParams is a reference type (it is changed through the property), so these lines
            // change the caller's object: it is marked as not restored and as a replay starting at
            // round 0.
            StartParams.IsRestored = false;
            StartParams.StartRound = 0;
            StartParams.IsReplayBonusGame = true;
            ShowFinishPopup = showFinishPopup;
        }
    }
}
