/*
 * The reply sent when a game starts: the last spin result to restore, the reels to spin, bonus
 * progress, the pay table, available bets, line count, and the player's level and status.
 */
using System.Collections.Generic;
using Slots.Common.Lobby.Model.Games;
using Slots.Common.Lobby.Model.UserInfo;

namespace Slots.Common.Plugin.Model
{
    public class StartGameResponse
    {
        public SpinResult lastSpinResult { get; set; }
        public List<List<int>> reelsToSpin { get; set; }
        public bool bonusGameCompleted { get; set; }
        public int bonusLevel { get; set; }
        public List<PayTableItem> payTable { get; set; }
        public Bet[] availableBets { get; set; }
        public int linesCount { get; set; }
        public bool userDON { get; set; }
        public bool needToRestoreReplayBonus { get; set; }
        public UserLevel userLevel { get; set; }
        public UserStatus userStatus { get; set; }
    }
}
