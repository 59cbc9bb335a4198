using System.Collections.Generic;
using Slots.Common.Lobby.Model.Bonus;
using Slots.Common.Plugin.Model;

namespace GameServer
{
    /// <summary>
    /// One player as the stand-in keeps it: who they are, their session, coins, level and the
    /// state of their machines.
    /// </summary>
    public class User
    {
        public long Id;
        public string SnId;
        public string FirstName;
        public string SessionId;
        public long Balance;
        public int Level = 1;
        public long Experience;
        public bool NotificationsEnabled;
        public long NextDailyBonusTicks;
        public int DailyBonusCounter;
        public long NextSpecialBonusTicks;
        public int SpecialBonusesCollected;
        public int LastBonusId;

        /// <summary>
        /// Bonuses waiting to be collected (mystery gifts, the super bonus), besides the hourly
        /// SPECIAL_BONUS.
        /// </summary>
        public readonly List<Bonus> Bonuses = new List<Bonus>();

        /// <summary>
        /// The last spin on each machine (by game sub type id), which start_game gives back.
        /// </summary>
        public readonly Dictionary<int, SpinResult> LastSpins = new Dictionary<int, SpinResult>();

        public string RateAction;
        public double DepositBox;

        /// <summary>
        /// The machine whose last win may still be gambled (double-or-nothing), and the open gamble.
        /// </summary>
        public int GambleMachineId;
        public DonGame Don;
        public DosGame Dos;

        /// <summary>
        /// The open bonus game, or null.
        /// </summary>
        public BonusGame Bonus;
    }
}
