// Game server stand-in (see Server): the server's methods at the app's RPC addresses.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Web;
using ApiCommunication.Network;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Slots.Common.Authentication.Model;
using Slots.Common.Config;
using Slots.Common.Lobby.Model;
using Slots.Common.Lobby.Model.Admin;
using Slots.Common.Lobby.Model.Bonus;
using Slots.Common.Lobby.Model.Bonus.Info;
using Slots.Common.Lobby.Model.Bonus.MGAP;
using Slots.Common.Lobby.Model.Contests.Response;
using Slots.Common.Lobby.Model.DepositBox;
using Slots.Common.Lobby.Model.DOS;
using Slots.Common.Lobby.Model.Games;
using Slots.Common.Lobby.Model.Gifts;
using Slots.Common.Lobby.Model.InApp;
using Slots.Common.Lobby.Model.Payments;
using Slots.Common.Lobby.Model.UserInfo;
using Slots.Common.Network;
using Slots.Common.Network.ApiRequests;
using Slots.Common.Payments;
using Slots.Common.Plugin.Model;

namespace GameServer
{
    /// <summary>
    /// The game server's methods, at the addresses of Slots.Common.Network.RpcAddresses: each reads
    /// its ApiRequest model and answers {"errorCode", "data"} from the players' state.
    /// </summary>
    public class GameApi
    {
        private const int DailyBonusSegments = 8;
        private const long DailyBonusUnit = 1000;
        private static readonly TimeSpan DailyBonusPeriod = TimeSpan.FromHours(24);
        private const int SpecialBonusId = 1;
        private const string SpecialBonus = "SPECIAL_BONUS";
        private const string MysteryGift = "MYSTERY_GIFT";
        private const long SpecialBonusUnit = 500;
        private const string MegaBonusType = "MEGA_BONUS";
        private const int SpecialBonusesPerMegaBonus = 3;
        private static readonly int[] MegaBonusSegments = { 1, 2, 3, 5, 8, 10, 15, 20 };
        private static readonly int[] MegaBonusMultipliers = { 1, 2, 3, 5 };
        private static readonly TimeSpan SpecialBonusPeriod = TimeSpan.FromHours(1);
        // Coin packs of the purchase page: price and coins per unit of price.
        private static readonly double[] PackPrices = { 1.99, 4.99, 9.99, 19.99, 49.99, 99.99 };
        private const long CoinsPerDollar = 10000;
        // The deposit box keeps a share of each bet up to its cap; opening it is bought.
        private const double DepositBoxRate = 0.05;
        private const double DepositBoxCap = 50000;
        // Account restoration codes, and the codes the app reads for a refused one.
        private static readonly TimeSpan RestoreCodeLifetime = TimeSpan.FromHours(24);
        private const long RestoreCodeExpired = -54;
        private const long RestoreCodeUsed = -56;
        private const long RestoreCodeInvalid = -57;
        private const long RestoreSameDevice = -58;
        // The login's own errorCode (in its data) for an old client.
        private const int UpdateAvailable = 1;
        private const int UpdateRequired = 2;

        // The app's FeatureType ids the stand-in runs: PayToUnlockMachine 13, AccountRestoration 17,
        // PersonalOfferFeature 20, SaContests 21, MachineManagement 22, NewRateUsTriggers 31,
        // PayToReplayBonusGame 42, AutoSpin 45, MegaWin 46, BigWin 53, FiveOfKind 54,
        // SuperBonusRespin 55, HourlyAndSuperBonus 61, TrButtonAnimation 66, TRS 67,
        // MiniGameAfterPurchase 72, GoldenRoom 75, MysteryGiftGroupB 85 (not its other group, C),
        // HouseBonus 88, Jackpot 159, JackpotEligibility 162, DOS 300, DepositBox 302,
        // DoubleXpOnMaxBetIndicator 316, HyperPowerIndicator 330, BiggerAndBetterIndicators 337.
        // Off: the classic payment page's other variant (NewPaymentPage, and TrsRebranding, which
        // only it reads: the pages carry no new background) and the asset packages (SpecialAssets,
        // DownloadableAssets), which need files the stand-in has not; no job reads the rest.
        private static readonly HashSet<int> OnFeatures = new HashSet<int>
        {
            13, 17, 20, 21, 22, 31, 42, 45, 46, 53, 54, 55, 61, 66, 67, 72, 75, 85, 88, 159, 162, 300, 302, 316, 330, 337
        };
        // What the payment pages sell besides coins, and the double XP bought.
        private const double XpMultiplierPrice = 2.99;
        private const int XpMultiplierMinutes = 60;
        private const double UnlockPricePerLevel = 0.99;
        private const double DosPrice = 0.99;
        private const double OtherPrice = 1.99;
        // A mini game after purchase offers these rewards (in daily bonus units a level) and pays one.
        private static readonly int[] MgapRewardUnits = { 1, 2, 5, 10 };

        private readonly Dictionary<string, Func<string, object>> _routes = new Dictionary<string, Func<string, object>>();
        private readonly object _lock = new object();
        private readonly Users _users = new Users();
        private readonly Games _games = new Games();
        private readonly Contest _contest;
        private readonly Jackpot _jackpot;
        private readonly Gifts _gifts = new Gifts();
        private readonly HashSet<int> _clientTypes = new HashSet<int>();
        private readonly Dictionary<string, RestoreCode> _restoreCodes = new Dictionary<string, RestoreCode>();
        private readonly HashSet<string> _receipts = new HashSet<string>();
        private int _lastTransactionId;
        private readonly Random _random;

        private class RestoreCode
        {
            public User User;
            public DateTime Expires;
            public bool Used;
        }

        /// <summary>
        /// Where the server writes what it would send by mail (account restoration codes).
        /// </summary>
        public Action<string> Mail = text => { };

        /// <summary>
        /// A login from a client_version below MinVersion must update (its errorCode 2, no session);
        /// below LatestVersion it may (errorCode 1). Null: no such version.
        /// </summary>
        public Version MinVersion;
        public Version LatestVersion;

        /// <summary>
        /// While on, every request is answered with the maintenance code.
        /// </summary>
        public bool Maintenance;

        public GameApi(Random random)
        {
            _random = random;
            _contest = new Contest(_games.MachineIds);
            _jackpot = new Jackpot(_games.JackpotMachineIds);

            _routes[RpcAddresses.Login.RpcMethod] = body => Login(JsonConvert.DeserializeObject<ApiRequest.Login>(body));
            Route<ApiRequest.Login>(RpcAddresses.Merge, Merge);
            Route<ApiRequest.AuthProperties>(RpcAddresses.UpdateAuthProperties, (user, r) =>
            {
                // The player's social network profile: their id there names them from now on.
                if (!string.IsNullOrEmpty(r.sn_user_id))
                {
                    user.SnId = r.sn_user_id;
                }
                return null;
            });
            Route<ApiRequest.Base>(RpcAddresses.Logout, (user, r) =>
            {
                _users.Logout(user);
                return null;
            });
            Route<ApiRequest.Notifications>(RpcAddresses.SetNotificationsEnabled, (user, r) =>
            {
                user.NotificationsEnabled = r.enabled;
                return null;
            });
            Route<ApiRequest.Token>(RpcAddresses.SendRestoreToken, (user, r) =>
            {
                var code = _random.Next(100000, 1000000).ToString();
                _restoreCodes[code] = new RestoreCode { User = user, Expires = DateTime.UtcNow + RestoreCodeLifetime };
                Mail("account restoration code for user " + user.Id + " to " + r.token + ": " + code);
                return null;
            });
            Route<ApiRequest.Token>(RpcAddresses.RestoreAccount, RestoreAccount);
            _routes[RpcAddresses.CheckMaintenance.RpcMethod] = body => null;

            Route<ApiRequest.Base>(RpcAddresses.GetUserInfo, (user, r) => UserInfo(user));
            Route<ApiRequest.Base>(RpcAddresses.GetGamesInfo, (user, r) => _games.GamesInfo());
            Route<ApiRequest.Named>(RpcAddresses.GetDailyBonusInfo, (user, r) => DailyBonusInfo(user));
            Route<ApiRequest.DailyBonus>(RpcAddresses.CollectDailyBonus, (user, r) => CollectDailyBonus(user));
            Route<ApiRequest.Base>(RpcAddresses.DailyBonusCheat, (user, r) =>
            {
                user.NextDailyBonusTicks = 0;
                return null;
            });

            Route<ApiRequest.Base>(RpcAddresses.GetUserBonuses, (user, r) => new UserBonusesResponse { userBonuses = UserBonuses(user) });
            Route<ApiRequest.CollectBonus>(RpcAddresses.CollectUserBonus, CollectUserBonus);
            Route<ApiRequest.Base>(RpcAddresses.CreateMysteryGift, (user, r) =>
            {
                var gift = new Bonus { bonusId = ++user.LastBonusId + SpecialBonusId, bonusType = MysteryGift, bonusValue = (1 + _random.Next(5)) * DailyBonusUnit * user.Level };
                user.Bonuses.Add(gift);
                return new CreateBonusResponse { bonus = gift };
            });
            Route<ApiRequest.Named>(RpcAddresses.GetPaymentPage, (user, r) => PaymentPage(user, r.name));
            Route<ApiRequest.Base>(RpcAddresses.GetPersonalOffer, (user, r) => PersonalOffer.Of(user));
            // The store's payment callback, at the address the app's config gives it (a form, not JSON).
            _routes[new DynamicConfig().GetValueAsString("servers:payment_callback_url_android")] = body => Purchase(HttpUtility.ParseQueryString(body));

            Route<ApiRequest.Named>(RpcAddresses.GetSuperBonusInfo, (user, r) => new SuperBonusInfoResponse
            {
                megaBonus = new MegaBonus
                {
                    MaxWin = MegaBonusSegments.Max() * MegaBonusMultipliers.Max() * SpecialBonusUnit * user.Level,
                    segments = MegaBonusSegments.Select(s => (int)(s * SpecialBonusUnit * user.Level)).ToList(),
                    multipliers = MegaBonusMultipliers.ToList()
                }
            });
            Route<ApiRequest.Base>(RpcAddresses.SpinSuperBonus, SpinSuperBonus);
            // A respin is bought (SbrAdditionRespin), and the store stand-in answers unpaid: there is
            // never a RESPIN_MEGABONUS to spin.
            Route<ApiRequest.Base>(RpcAddresses.RespinSuperBonus, (user, r) =>
            {
                throw new ServerError(ServerError.BadRequest, "no super bonus respin bought");
            });
            Route<ApiRequest.Named>(RpcAddresses.RateApp, (user, r) =>
            {
                user.RateAction = r.name;
                return null;
            });
            Route<ApiRequest.Base>(RpcAddresses.GetRooms, (user, r) => new GetRoomsMessage { rooms = _games.Rooms() });
            Route<ApiRequest.Id>(RpcAddresses.OpenRoom, (user, r) =>
            {
                var room = _games.Rooms().FirstOrDefault(x => x.id == r.id);
                if (room == null)
                {
                    throw new ServerError(ServerError.BadRequest, "no room " + r.id);
                }
                return new OpenRoomMessage { configuration = room.configuration };
            });
            // Mini games after purchase come with accepted purchases; each is collected once, and pays
            // one of its rewards.
            Route<ApiRequest.Base>(RpcAddresses.GetMgapStatus, (user, r) => UserInfo(user).userInfo);
            Route<ApiRequest.Id>(RpcAddresses.CollectMgap, (user, r) =>
            {
                if (!user.MgapTransactions.Remove((int)r.id))
                {
                    throw new ServerError(ServerError.BadRequest, "no purchase " + r.id);
                }
                var rewards = MgapRewardUnits.Select(units => units * DailyBonusUnit * user.Level)
                    .Select(coins => new MGapReward { rewardType = "COINS", coinsAmount = coins, rewardValue = coins.ToString(CultureInfo.InvariantCulture) }).ToList();
                var win = _random.Next(rewards.Count);
                user.Balance += rewards[win].coinsAmount;
                return new CollectMGapMessage { rewards = rewards, winRewardIndex = win };
            });
            Route<ApiRequest.Base>(RpcAddresses.GetDepositBoxData, (user, r) => new DepositBoxDataResponse
            {
                depositBoxUserData = new DepositBoxUserData { coins = user.DepositBox, cap = DepositBoxCap }
            });
            Route<ApiRequest.Base>(RpcAddresses.GetMysteryGiftLevel, (user, r) => new MysteryGiftLevelResponse { level = user.Level });
            Route<ApiRequest.Base>(RpcAddresses.GetInAppMessages, (user, r) => new MessageResponse { messages = user.Messages });
            // The stand-in keeps no bought super bonus respins.
            Route<ApiRequest.Base>(RpcAddresses.GetBonusRecoveryInfo, (user, r) => new BonusRecoveryInfoResponse());
            Route<ApiRequest.Base>(RpcAddresses.DosCheckRecovery, (user, r) => new DOSRecoveryResponse { recovery = user.Dos != null });
            Route<ApiRequest.Base>(RpcAddresses.DosStart, DosStart);
            Route<ApiRequest.DosBet>(RpcAddresses.DosBet, (user, r) => OpenDos(user).Bet(_random, r.card_type, r.cheat));
            Route<ApiRequest.Base>(RpcAddresses.DosCollect, (user, r) => EndDos(user, true));
            Route<ApiRequest.Base>(RpcAddresses.DosClose, (user, r) => EndDos(user, false));
            Route<ApiRequest.UserIds>(RpcAddresses.GetHighScores, (user, r) => _users.HighScores(r.user_sn_ids)
                .Select(u => new UserHighscoreItem { userSnId = u.SnId, level = u.Level, firstName = u.FirstName, lastName = u.LastName }).ToArray());

            Route<ApiRequest.Base>(RpcAddresses.GetContestSettings, (user, r) => new ContestsSettingsResponse
            {
                availableClientTypes = _clientTypes.ToList(),
                availableInSa = true,
                contestsAvailableFromLevel = 1
            });
            Route<ApiRequest.Contest>(RpcAddresses.GetContestsList, (user, r) => _contest.List(user, r.level));
            Route<ApiRequest.Contest>(RpcAddresses.GetContestInfo, (user, r) => _contest.Info(user, r.contest_instance_id, r.game_sub_type_id, r.level));
            Route<ApiRequest.Base>(RpcAddresses.GetContestWinnings, (user, r) => _contest.Winnings(user));
            Route<ApiRequest.Base>(RpcAddresses.GetJackpots, (user, r) => _jackpot.Jackpots());
            Route<ApiRequest.Token>(RpcAddresses.CreateJackpotMinigame, (user, r) => _jackpot.CreateMiniGame(user, r.token));
            Route<ApiRequest.Minigame>(RpcAddresses.PlayJackpotMinigame, (user, r) => _jackpot.Play(_random, user, r.mini_game_id, r.version));

            Route<ApiRequest.Base>(RpcAddresses.GetCoupons, (user, r) => _gifts.Inbox(user));
            Route<ApiRequest.CreateCoupon>(RpcAddresses.CreateCoupon, (user, r) => _gifts.Create(user, r.gift_type_id, r.promo));
            Route<ApiRequest.Named>(RpcAddresses.CreateCouponEvent, (user, r) => _gifts.Create(user, (int)CouponType.Cash));
            Route<ApiRequest.CouponAction>(RpcAddresses.SendCoupon, (user, r) =>
            {
                _gifts.Send(user, r.coupon, r.receivers, _users.All);
                return null;
            });
            Route<ApiRequest.CouponAction>(RpcAddresses.CollectCoupon, (user, r) =>
            {
                _gifts.Collect(user, r.coupon);
                return null;
            });
            Route<ApiRequest.CouponAction>(RpcAddresses.GainCoupon, (user, r) => _gifts.Gain(user, r.coupon));
            Route<ApiRequest.Base>(RpcAddresses.GetTodayReceivers, (user, r) => _gifts.TodayReceivers(user));

            Route<ApiRequest.Game>(RpcAddresses.StartGame, (user, r) => StartGame(user, r));
            Route<ApiRequest.Spin>(RpcAddresses.Spin, Spin);
            Route<ApiRequest.BonusStep>(RpcAddresses.BonusAction, BonusAction);
            Route<ApiRequest.Game>(RpcAddresses.DonStart, DonStart);
            Route<ApiRequest.DonSpin>(RpcAddresses.DonSpin, (user, r) =>
            {
                // A lost gamble stays open, at 0, until it is collected.
                var don = OpenDon(user, r);
                don.Guess(_random, r.selection, r.colors);
                return don.Response();
            });
            Route<ApiRequest.Game>(RpcAddresses.DonCollect, (user, r) =>
            {
                var don = OpenDon(user, r);
                user.Balance += (long)don.Balance;
                user.Don = null;
                return don.Response();
            });
            Route<ApiRequest.Game>(RpcAddresses.CancelBonusRestore, (user, r) =>
            {
                var bonus = OpenBonus(user, r);
                bonus.Closed = true;
                CloseBonus(user);
                return StartGame(user, r);
            });
        }

        /// <summary>
        /// Answers one request to the method; an unknown method or a refused request gets an
        /// error reply.
        /// </summary>
        public string Answer(string method, string body, out long errorCode)
        {
            Func<string, object> route;
            object data = null;
            errorCode = 0;
            if (Maintenance)
            {
                errorCode = ServerError.Maintenance;
            }
            else if (!_routes.TryGetValue(method, out route))
            {
                errorCode = ServerError.UnknownRequest;
            }
            else
            {
                try
                {
                    lock (_lock)
                    {
                        data = route(string.IsNullOrEmpty(body) ? "{}" : body);
                    }
                }
                catch (ServerError e)
                {
                    errorCode = e.Code;
                }
                catch (JsonException)
                {
                    errorCode = ServerError.BadRequest;
                }
            }
            return JsonConvert.SerializeObject(new GameServerReply<object> { errorCode = errorCode, data = data });
        }

        /// <summary>
        /// The feature checker (a form of wanted_features, session_id, user_id): of the features
        /// asked for, those the stand-in runs are on.
        /// </summary>
        public string AvailableFeatures(string form)
        {
            var wanted = (HttpUtility.ParseQueryString(form ?? string.Empty)["wanted_features"] ?? string.Empty).Split(',');
            var on = OnFeatures.Where(id => wanted.Contains(id.ToString()));
            return JsonConvert.SerializeObject(new { resultCode = 0, result = on.Select(id => new { featureId = id, developerMode = false }) });
        }

        /// <summary>
        /// The user of an open session, or null (the reward server's players).
        /// </summary>
        public User UserOfSession(string sessionId, long userId)
        {
            lock (_lock)
            {
                try
                {
                    return _users.BySession(sessionId, userId);
                }
                catch (ServerError)
                {
                    return null;
                }
            }
        }

        private void Route<T>(RpcAddress address, Func<User, T, object> handler) where T : ApiRequest.Base
        {
            _routes[address.RpcMethod] = body =>
            {
                var request = JsonConvert.DeserializeObject<T>(body);
                return handler(_users.BySession(request.session_id, request.user_id), request);
            };
        }

        #region Users

        /// <summary>
        /// Logs in to the user of the social network id, else of the device's guid; a new one the first
        /// time; an old client is told to update (see MinVersion).
        /// </summary>
        private LoginResponse Login(ApiRequest.Login request)
        {
            if (string.IsNullOrEmpty(request.sn_user_id ?? request.guid))
            {
                throw new ServerError(ServerError.BadRequest, "login without a guid");
            }
            Version version;
            Version.TryParse(request.client_version, out version);
            if (version < MinVersion)
            {
                return new LoginResponse { errorCode = UpdateRequired };
            }
            bool created;
            var user = _users.Login(request.sn_user_id ?? request.guid, out created);
            if (request.sn_user_id != null)
            {
                // A social network's player goes by their id there (gifts and high scores name them by it).
                user.SnId = request.sn_user_id;
            }
            _clientTypes.Add(request.client_type_id);
            // On a social network login, the device's own account (its guid's) may join this one (Merge).
            var device = request.sn_user_id != null ? _users.ByGuid(request.guid) : null;
            return new LoginResponse
            {
                errorCode = version < LatestVersion ? UpdateAvailable : 0,
                sessionInfo = new SessionInfo { userDbId = user.Id, sessionId = user.SessionId, userSnId = user.SnId },
                isNewUser = created,
                mergeResultInfo = device != null && device != user ? new MergeResultInfo { experience = device.Experience } : null
            };
        }

        /// <summary>
        /// The anonymous account of the guid joins the logged-in user: its coins move over and the
        /// guid logs in to this user from now on.
        /// </summary>
        private object Merge(User user, ApiRequest.Login request)
        {
            var anonymous = _users.ByGuid(request.guid);
            if (anonymous != null && anonymous != user)
            {
                user.Balance += anonymous.Balance;
                anonymous.Balance = 0;
                _users.Logout(anonymous);
            }
            if (!string.IsNullOrEmpty(request.guid))
            {
                _users.Link(request.guid, user);
            }
            return null;
        }

        /// <summary>
        /// A code mailed to another account's owner moves this device to that account: the guids
        /// that led here lead there, and the restored account's old session is told so.
        /// </summary>
        private RestoreAccountResponse RestoreAccount(User user, ApiRequest.Token request)
        {
            RestoreCode code;
            if (request.token == null || !_restoreCodes.TryGetValue(request.token, out code))
            {
                throw new ServerError(RestoreCodeInvalid, "no such restoration code");
            }
            if (code.Used)
            {
                throw new ServerError(RestoreCodeUsed, "restoration code used");
            }
            if (DateTime.UtcNow > code.Expires)
            {
                throw new ServerError(RestoreCodeExpired, "restoration code expired");
            }
            if (code.User == user)
            {
                throw new ServerError(RestoreSameDevice, "the account is already this device's");
            }
            code.Used = true;
            _users.Restore(user, code.User);
            return new RestoreAccountResponse { restoredUserId = code.User.Id };
        }

        private static long NextLevelExperience(User user)
        {
            return 1000L * user.Level * user.Level;
        }

        private static long LevelReward(int level)
        {
            return 1000L * level;
        }

        private UserLevel UserLevel(User user)
        {
            return new UserLevel { level = user.Level, levelExperience = user.Experience, nextLevelExperience = NextLevelExperience(user), nextLevelReward = LevelReward(user.Level + 1) };
        }

        private GetUserInfoResponse UserInfo(User user)
        {
            return new GetUserInfoResponse
            {
                userInfo = new UserInfo
                {
                    userFirstName = user.FirstName,
                    timeTillNextDailyBonus = SecondsTill(user.NextDailyBonusTicks),
                    dailyBonusCounter = user.DailyBonusCounter,
                    dailyBonusMultiplier = 1,
                    mgapInfo = new MgapInfo { transactions = user.MgapTransactions },
                    // Double XP is bought through the store, which answers unpaid; a lost
                    // double-or-nothing game may give it for a while.
                    features = new Dictionary<string, JObject> { { typeof(XPMultiplier).Name, JObject.FromObject(new XPMultiplier
                    {
                        Status = DoubleXp(user) ? FeatureStatus.On : FeatureStatus.Off,
                        timeToEnd = SecondsTill(user.DoubleXpEndTicks) * 1000
                    }) } }
                },
                userLevel = UserLevel(user),
                userStatus = new UserStatus { balance = user.Balance }
            };
        }

        private static bool DoubleXp(User user)
        {
            return user.DoubleXpEndTicks > DateTime.UtcNow.Ticks;
        }

        /// <summary>
        /// The bet adds to the experience (twice while double XP runs); each level reached pays its
        /// reward.
        /// </summary>
        private LevelRewards AddExperience(User user, long amount)
        {
            long reward = 0;
            user.Experience += amount;
            while (user.Experience >= NextLevelExperience(user))
            {
                user.Level++;
                reward += LevelReward(user.Level);
            }
            user.Balance += reward;
            return reward > 0 ? new LevelRewards { rewardCointAmount = reward } : null;
        }

        #endregion

        #region Daily bonus

        private DailyBonusInfoResponse DailyBonusInfo(User user)
        {
            var segments = new List<DailyBonusSegment>();
            for (var i = 0; i < DailyBonusSegments; i++)
            {
                segments.Add(new DailyBonusSegment { id = i + 1, winAmount = (i + 1) * DailyBonusUnit * user.Level });
            }
            return new DailyBonusInfoResponse { segments = segments, maxAmount = (int)segments.Max(s => s.winAmount) };
        }

        private CollectDailyBonusResponse CollectDailyBonus(User user)
        {
            if (DateTime.UtcNow.Ticks < user.NextDailyBonusTicks)
            {
                throw new ServerError(ServerError.BadRequest, "the daily bonus is not due yet");
            }
            var segment = DailyBonusInfo(user).segments[_random.Next(DailyBonusSegments)];
            user.Balance += segment.winAmount;
            user.DailyBonusCounter++;
            user.NextDailyBonusTicks = (DateTime.UtcNow + DailyBonusPeriod).Ticks;
            return new CollectDailyBonusResponse { amount = segment.winAmount, multiplier = 1, winningSegmentId = segment.id };
        }

        #endregion

        #region Bonuses and purchases

        private Bonus HourlyBonus(User user)
        {
            return new Bonus
            {
                bonusId = SpecialBonusId,
                bonusType = SpecialBonus,
                bonusValue = SpecialBonusUnit * user.Level,
                bonusInfo = new SpinResultSuperBonusInfo { timeToNextBonus = SecondsTill(user.NextSpecialBonusTicks), interval = (long)SpecialBonusPeriod.TotalSeconds }
            };
        }

        private static long SecondsTill(long ticks)
        {
            return (long)Math.Ceiling(Math.Max(0, TimeSpan.FromTicks(ticks - DateTime.UtcNow.Ticks).TotalSeconds));
        }

        private List<Bonus> UserBonuses(User user)
        {
            var bonuses = new List<Bonus> { HourlyBonus(user) };
            bonuses.AddRange(user.Bonuses);
            return bonuses;
        }

        /// <summary>
        /// The hourly bonus pays once its time has come and starts the next hour; a gift pays once.
        /// </summary>
        private CollectBonusResponse CollectUserBonus(User user, ApiRequest.CollectBonus request)
        {
            var bonus = UserBonuses(user).FirstOrDefault(b => b.bonusId == request.bonus_id);
            if (bonus == null || (bonus.bonusType == SpecialBonus && bonus.bonusInfo.timeToNextBonus > 0))
            {
                throw new ServerError(ServerError.BadRequest, "no bonus " + request.bonus_id + " to collect");
            }
            if (bonus.bonusType == SpecialBonus)
            {
                user.NextSpecialBonusTicks = (DateTime.UtcNow + SpecialBonusPeriod).Ticks;
                // Every few hourly bonuses bring the super bonus wheel.
                if (++user.SpecialBonusesCollected % SpecialBonusesPerMegaBonus == 0)
                {
                    user.Bonuses.Add(new Bonus { bonusId = ++user.LastBonusId + SpecialBonusId, bonusType = MegaBonusType, bonusInfo = new SpinResultSuperBonusInfo() });
                }
            }
            user.Bonuses.Remove(bonus);
            user.Balance += bonus.bonusValue;
            return new CollectBonusResponse
            {
                bonusId = bonus.bonusId,
                bonusType = bonus.bonusType,
                bonusValue = bonus.bonusValue,
                bonusOperationStatus = "SUCCESSFUL",
                bonusInfo = HourlyBonus(user).bonusInfo,
                balance = user.Balance
            };
        }

        /// <summary>
        /// Spins the super bonus wheel the user has: a segment times a multiplier, paid at once.
        /// </summary>
        private SpinSuperBonusResponse SpinSuperBonus(User user, ApiRequest.Base request)
        {
            var bonus = user.Bonuses.FirstOrDefault(b => b.bonusType == MegaBonusType);
            if (bonus == null)
            {
                throw new ServerError(ServerError.BadRequest, "no super bonus to spin");
            }
            var segments = MegaBonusSegments.Select((s, i) => new BonusSegment { segmentId = i, value = (int)(s * SpecialBonusUnit * user.Level) }).ToList();
            var winId = _random.Next(segments.Count);
            var multiplierId = _random.Next(MegaBonusMultipliers.Length);
            var total = (long)segments[winId].value * MegaBonusMultipliers[multiplierId];
            user.Bonuses.Remove(bonus);
            user.Balance += total;
            return new SpinSuperBonusResponse
            {
                spinResultDto = new SuperBonusSpinResult
                {
                    bonusId = bonus.bonusId,
                    winId = winId,
                    multiplierId = multiplierId,
                    bonusSegments = segments,
                    multiplierSegments = MegaBonusMultipliers.ToList(),
                    firstTimeSuperBonus = user.SpecialBonusesCollected == SpecialBonusesPerMegaBonus,
                    megaBonusAmount = total,
                    totalAmount = total
                }
            };
        }

        /// <summary>
        /// The offers of a payment page: coin packs (IAP), more coins per dollar the higher the
        /// level; double XP; each machine above the user's level; an undo or a buy-back of the coins
        /// lost in double-or-nothing; a bonus replay, a super bonus respin, the deposit box. Buying
        /// goes through the store, which here answers unpaid unless a test has it pay (see Purchase).
        /// </summary>
        private PaymentPage PaymentPage(User user, string paymentType)
        {
            var offers = new List<object>();
            if (paymentType == PaymentType.IAP.ToString())
            {
                for (var i = 0; i < PackPrices.Length; i++)
                {
                    var coins = Math.Round(PackPrices[i] * CoinsPerDollar * (1 + user.Level / 10.0));
                    offers.Add(new CoinsCurrencyInfo { cost = PackPrices[i], quantity = coins, quantityWithDiscount = coins, isDefault = i == PackPrices.Length / 2 });
                }
            }
            else if (paymentType == PaymentType.BuyXPMultiplier.ToString())
            {
                offers.Add(new XPMultiplierCurrencyInfo { cost = XpMultiplierPrice, durationInMinutes = XpMultiplierMinutes });
            }
            else if (paymentType == PaymentType.UnlockMachine.ToString())
            {
                offers.AddRange(_games.GamesInfo().games[0].subGames.Where(g => g.readyForUnlockByMoney && g.levelTypeId > user.Level)
                    .Select(g => new UnlockMachineCurrencyInfo { gameSubTypeId = g.gameSubTypeId, cost = UnlockPricePerLevel * (g.levelTypeId - user.Level) }));
            }
            else if (paymentType == PaymentType.Dos.ToString() || paymentType == PaymentType.ExtraRounds.ToString())
            {
                offers.Add(new DosCurrencyInfo { cost = DosPrice, quantity = user.Dos != null ? user.Dos.Stake : 0 });
            }
            else if (paymentType != null && Enum.IsDefined(typeof(PaymentType), paymentType))
            {
                offers.Add(new CurrencyInfoBase { cost = OtherPrice });
            }
            return new PaymentPage { trsMultiplier = 1, currencyInfos = offers.Select(JObject.FromObject).ToList() };
        }

        /// <summary>
        /// The store's payment callback (the store's signed data as the receipt, user_db_id and
        /// product_name, which the app makes of the product type and its cost): a product on one of
        /// the user's payment pages is accepted, once a receipt and only by a receipt (the store's
        /// purchase data) that names it. A coin pack pays its coins, and each accepted purchase leaves
        /// a mini game after purchase to collect.
        /// </summary>
        private object Purchase(NameValueCollection form)
        {
            var user = _users.All.FirstOrDefault(u => u.Id.ToString(CultureInfo.InvariantCulture) == form["user_db_id"]);
            var product = form["product_name"];
            var offers = user == null ? new List<JObject>() : Enum.GetNames(typeof(PaymentType)).SelectMany(page => PaymentPage(user, page).currencyInfos)
                .Where(o => Enum.GetNames(typeof(ProductType)).Any(type => product == string.Format(CultureInfo.InvariantCulture, "{0}_{1}", type, (double)o["cost"]).ToLowerInvariant()))
                .ToList();
            if (offers.Count == 0 || ReceiptProduct(form["signed_data"]) != product || !_receipts.Add(form["signed_data"]))
            {
                throw new ServerError(ServerError.BadRequest, "purchase of " + product + " refused");
            }
            var pack = offers.FirstOrDefault(o => o["quantityWithDiscount"] != null);
            if (product.StartsWith(ProductType.Coins.ToString().ToLowerInvariant() + "_") && pack != null)
            {
                user.Balance += (long)(double)pack["quantityWithDiscount"];
            }
            user.MgapTransactions.Add(++_lastTransactionId);
            return null;
        }

        /// <summary>
        /// The product a receipt names: the productId of the store's purchase data; null for no receipt.
        /// </summary>
        private static string ReceiptProduct(string receipt)
        {
            try
            {
                return string.IsNullOrEmpty(receipt) ? null : JObject.Parse(receipt).Value<string>("productId");
            }
            catch (JsonReaderException)
            {
                return null;
            }
        }

        #endregion

        #region Game

        private Machine FindMachine(ApiRequest.Game request)
        {
            var machine = _games.Find(request.game_type_id, request.game_sub_type_id);
            if (machine == null)
            {
                throw new ServerError(ServerError.BadRequest, "no machine " + request.game_type_id + "/" + request.game_sub_type_id);
            }
            return machine;
        }

        private StartGameResponse StartGame(User user, ApiRequest.Game request)
        {
            var machine = FindMachine(request);
            var bets = _games.Bets();
            SpinResult lastSpin;
            if (!user.LastSpins.TryGetValue(machine.Id, out lastSpin))
            {
                lastSpin = machine.FirstView(Machine.MaxLines, bets[0]);
                // The lowest bet multiplier, x1: the multiplier machines read one from every start.
                lastSpin.betMultiplier = new Bet { id = bets[0].id, value = 1 };
            }
            if (user.GiftFreeSpins > 0 && !Machine.IsFree(lastSpin))
            {
                // The gift's free spins start here, at the machine's last bet.
                lastSpin.freeSpins = lastSpin.totalFreeSpins = lastSpin.giftFreeSpins = user.GiftFreeSpins;
                lastSpin.nextSpinWillBeGift = true;
                user.LastSpins[machine.Id] = lastSpin;
                user.GiftFreeSpins = 0;
            }
            var bonusOpen = user.Bonus != null && user.Bonus.GameSubTypeId == machine.Id;
            return new StartGameResponse
            {
                lastSpinResult = lastSpin,
                reelsToSpin = Machine.ByRow(machine.Strips),
                bonusGameCompleted = !bonusOpen,
                bonusLevel = bonusOpen ? user.Bonus.Round : 0,
                payTable = machine.PayTable(),
                availableBets = bets,
                linesCount = Machine.MaxLines,
                userLevel = UserLevel(user),
                userStatus = new UserStatus { balance = user.Balance }
            };
        }

        /// <summary>
        /// Takes lines x bet from the coins, spins, and adds the win; bonus icons on the first
        /// three reels open the machine's bonus game.
        /// </summary>
        private object Spin(User user, ApiRequest.Spin request)
        {
            var machine = FindMachine(request);
            var bet = _games.FindBet(request.bet_id);
            if (bet == null || request.lines < 1 || bet.levelId > user.Level)
            {
                throw new ServerError(ServerError.BadRequest, "no bet " + request.bet_id + " on " + request.lines + " lines at level " + user.Level);
            }
            if (user.Bonus != null)
            {
                throw new ServerError(ServerError.BadRequest, "a bonus game is open on machine " + user.Bonus.GameSubTypeId);
            }
            // The line bet: the open bet whose value the app sends as the feature value (in gift
            // spins, the gift's bet), else the bet's; where a bet multiplier is sent, its value (the
            // app then sends the bet's value as the lines). Free spins and respins cost nothing.
            SpinResult previous;
            user.LastSpins.TryGetValue(machine.Id, out previous);
            var featureBet = _games.Bets().FirstOrDefault(b => b.value == request.feature_value && b.levelId <= user.Level) ?? bet;
            var lineBet = request.multiplier != null ? Math.Max(1, request.multiplier.betMultiplierValue) : featureBet.value;
            var totalBet = Machine.IsFree(previous) ? 0 : request.lines * lineBet;
            if (user.Balance < totalBet)
            {
                throw new ServerError(ServerError.NotEnoughCoins, "balance " + user.Balance + " below the bet " + totalBet);
            }

            user.Balance -= totalBet;
            var result = machine.Spin(_random, request.lines, bet, lineBet, previous, request.cheat);
            result.betMultiplier = request.multiplier != null ? new Bet { id = request.multiplier.betMultiplierId, value = request.multiplier.betMultiplierValue } : null;
            user.Balance += result.winAmount;
            user.LastSpins[machine.Id] = result;
            user.GambleMachineId = result.winAmount > 0 ? machine.Id : 0;
            user.DepositBox = Math.Min(DepositBoxCap, user.DepositBox + totalBet * DepositBoxRate);
            _contest.AddSpin(user, totalBet, result.winAmount);
            var jackpotToken = _jackpot.AddBet(_random, user, machine.Id, totalBet, request.cheat);
            if (result.bonus)
            {
                user.Bonus = new BonusGame { GameSubTypeId = machine.Id, TotalBet = totalBet };
            }
            return new SpinGameResponse
            {
                spinResult = result,
                totalWin = result.winAmount,
                totalbet = totalBet,
                isWinning = result.winAmount > 0,
                rewards = AddExperience(user, totalBet * (DoubleXp(user) ? 2 : 1)),
                experienceMultiplier = DoubleXp(user) ? 2 : 1,
                depositBoxBalance = user.DepositBox,
                dosEnabled = result.winAmount > 0 && !result.scatter,
                jackpotToken = jackpotToken,
                spinTs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
            };
        }

        /// <summary>
        /// Reopens the user's gamble on the machine, or stakes the machine's last win (taken from
        /// the coins); with neither there is no gamble to show.
        /// </summary>
        private UserDonResponse DonStart(User user, ApiRequest.Game request)
        {
            var machine = FindMachine(request);
            if (user.Don == null && user.GambleMachineId == machine.Id)
            {
                var win = user.LastSpins[machine.Id].winAmount;
                user.Balance -= win;
                user.Don = new DonGame { GameSubTypeId = machine.Id, Balance = win };
                user.GambleMachineId = 0;
            }
            return user.Don != null && user.Don.GameSubTypeId == machine.Id ? user.Don.Response() : new UserDonResponse();
        }

        /// <summary>
        /// Reopens the user's double-or-nothing game, or stakes the last spin's win (taken from the
        /// coins) in a new one.
        /// </summary>
        private DOSStartResponse DosStart(User user, ApiRequest.Base request)
        {
            if (user.Dos == null)
            {
                if (user.GambleMachineId == 0)
                {
                    throw new ServerError(ServerError.BadRequest, "no win to double");
                }
                var win = user.LastSpins[user.GambleMachineId].winAmount;
                user.Balance -= win;
                user.Dos = new DosGame(win);
                user.GambleMachineId = 0;
            }
            return user.Dos.Start();
        }

        private DosGame OpenDos(User user)
        {
            if (user.Dos == null)
            {
                throw new ServerError(ServerError.BadRequest, "no double-or-nothing game open");
            }
            return user.Dos;
        }

        private DOSCollectResponse EndDos(User user, bool collect)
        {
            var dos = OpenDos(user);
            user.Balance += dos.Payout(collect);
            if (collect && dos.Lost != null && dos.Lost.loseType == DosGame.DoubleXpLoss)
            {
                user.DoubleXpEndTicks = (DateTime.UtcNow + TimeSpan.FromMinutes(DosGame.DoubleXpMinutes)).Ticks;
            }
            user.Dos = null;
            return new DOSCollectResponse();
        }

        private DonGame OpenDon(User user, ApiRequest.Game request)
        {
            var machine = FindMachine(request);
            if (user.Don == null || user.Don.GameSubTypeId != machine.Id)
            {
                throw new ServerError(ServerError.BadRequest, "no gamble open on machine " + machine.Id);
            }
            return user.Don;
        }

        private BonusGame OpenBonus(User user, ApiRequest.Game request)
        {
            var machine = FindMachine(request);
            if (user.Bonus == null || user.Bonus.GameSubTypeId != machine.Id)
            {
                throw new ServerError(ServerError.BadRequest, "no bonus game open on machine " + machine.Id);
            }
            return user.Bonus;
        }

        /// <summary>
        /// A scatter's pick, when the machine's last spin opened one; else starting (or replaying
        /// the start of) the bonus answers its state, and any other action is a pick.
        /// </summary>
        private object BonusAction(User user, ApiRequest.BonusStep request)
        {
            SpinResult last;
            user.LastSpins.TryGetValue(request.game_sub_type_id, out last);
            var pick = user.Bonus == null ? Machine.PickScatter(_random, last, request.selection) : null;
            if (pick != null)
            {
                return pick;
            }
            var bonus = OpenBonus(user, request);
            if (request.action == Slots.Common.Plugin.Model.BonusAction.NORMAL || request.action == Slots.Common.Plugin.Model.BonusAction.REPLAY_START)
            {
                return bonus.State();
            }
            var response = bonus.Pick(_random, request.selection, request.cheat);
            CloseBonus(user);
            return response;
        }

        /// <summary>
        /// A closed bonus game pays its win and leaves the user.
        /// </summary>
        private void CloseBonus(User user)
        {
            if (user.Bonus != null && user.Bonus.Closed)
            {
                user.Balance += user.Bonus.TotalWin;
                user.Bonus = null;
            }
        }

        #endregion
    }
}
