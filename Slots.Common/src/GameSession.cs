using System;
using System.Collections.Generic;
using Slots.Common.Authentication.Flow;
using Slots.Common.DeviceInfo;
using Slots.Common.Lobby.Model.Bonus;
using Slots.Common.Lobby.Model.Games;
using Slots.Common.Lobby.Model.UserInfo;

namespace Slots.Common
{
    /// <summary>
    /// The logged-in player as the client knows it: session, coins, level and experience, and the
    /// lobby data the services last loaded.
    /// </summary>
    public class GameSession : IGameSession
    {
        private readonly IDeviceInfo _deviceInfo;
        private UserInfo _userInfo;

        public GameSession(IDeviceInfo deviceInfo)
        {
            _deviceInfo = deviceInfo;
            ExperienceController = new ExperienceController(this);
            serverBalance = new ServerBalance();
            LastGameBetIndexes = new Dictionary<int, int>();
            LastGameLinesCounts = new Dictionary<int, int>();
            AuthenticationState = AuthenticationState.NotAuthenticated;
        }

        public event Action<long> CoinsChanged;
        public event Action<int> LevelChanged;

        /// <summary>
        /// The client type the server knows this login by: the social network's or the standalone one.
        /// </summary>
        public ClientType ClientType
        {
            get
            {
                return AuthenticationState == AuthenticationState.SocialAuthenticated
                    ? _deviceInfo.SocialNetworkClientType
                    : _deviceInfo.StandaloneClientType;
            }
        }
        public AuthenticationState AuthenticationState { get; set; }
        public SessionInfo SessionInfo { get; set; }

        public long CurrentCoins { get; private set; }
        public ServerBalance serverBalance { get; private set; }
        public int CurrentLevel { get; private set; }
        public UserLevel UserLevel { get; private set; }
        public UserStatus UserStatus { get; private set; }
        public ExperienceController ExperienceController { get; private set; }

        /// <summary>
        /// Setting it also takes the end of the user's XP multiplier (double XP), if any.
        /// </summary>
        public UserInfo UserInfo
        {
            get { return _userInfo; }
            set
            {
                _userInfo = value;
                var xpMultiplier = value != null ? value.GetFeature<XPMultiplier>() : null;
                if (xpMultiplier != null)
                {
                    DoubleXpEndTime = DateTime.Now.AddMilliseconds(xpMultiplier.timeToEnd);
                }
            }
        }
        public UserBonusesResponse UserBonusInfo { get; set; }
        public DailyBonusInfoResponse DailyBonusInfo { get; set; }
        public GetGamesInfoResponse GamesInfo { get; set; }
        public long FacebookRewardCoins { get; set; }
        public int MysteryGiftLevel { get; set; }

        public bool DoubleXpFree { get; set; }
        public DateTime DoubleXpEndTime { get; set; }

        /// <summary>
        /// 2 while double XP runs (free or bought), else 1.
        /// </summary>
        public double XpMultiplierValue
        {
            get { return DoubleXpFree || DoubleXpEndTime > DateTime.Now ? 2 : 1; }
        }
        public DateTime PersonalOfferEndTime { get; set; }
        public int CountMaxBetInfoDisplayed { get; set; }
        public string CheatValue { get; set; }

        /// <summary>
        /// Per sub game: the bet index and lines count the player left it with.
        /// </summary>
        public Dictionary<int, int> LastGameBetIndexes { get; private set; }
        public Dictionary<int, int> LastGameLinesCounts { get; private set; }

        public void AddToCoins(long amount)
        {
            CurrentCoins += amount;
            serverBalance.Balance += amount;
            OnCoinsChanged();
        }

        /// <summary>
        /// A bonus's value, as the bonus service sends it; the fraction is dropped.
        /// </summary>
        public void AddToCoins(double amount)
        {
            AddToCoins((long)amount);
        }

        /// <summary>
        /// A slot's win or bet: the shown coins move, the server's balance already holds it.
        /// </summary>
        public void AddToCoinsFromSlot(long amount)
        {
            CurrentCoins += amount;
            OnCoinsChanged();
        }

        /// <summary>
        /// Takes the level and balance of a server reply.
        /// </summary>
        public void UpdateData(UserLevel userLevel, UserStatus userStatus)
        {
            if (userStatus != null)
            {
                UserStatus = userStatus;
                serverBalance.Balance = (long)userStatus.balance;
                CurrentCoins = serverBalance.Balance;
                OnCoinsChanged();
            }
            if (userLevel != null)
            {
                UserLevel = userLevel;
                SetLevel(userLevel.level);
            }
        }

        public void SyncUserLevel(int level, long experience)
        {
            ExperienceController.Set(experience);
            if (UserLevel != null)
            {
                UserLevel.level = level;
            }
            SetLevel(level);
        }

        private void SetLevel(int level)
        {
            if (CurrentLevel == level)
            {
                return;
            }
            CurrentLevel = level;
            var handler = LevelChanged;
            if (handler != null)
            {
                handler(level);
            }
        }

        private void OnCoinsChanged()
        {
            var handler = CoinsChanged;
            if (handler != null)
            {
                handler(CurrentCoins);
            }
        }
    }
}
