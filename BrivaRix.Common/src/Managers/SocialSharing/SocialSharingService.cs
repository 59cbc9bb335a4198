/*
 * Posts game events such as bonuses, big wins and level-ups to the player's social wall, one at a
 * time. TryShare puts a sharing into a single slot, overwriting any earlier one not yet taken, and
 * SendSharingsAsync starts a background run that takes and clears that slot before its first
 * await. The run waits on a one-slot semaphore so that posts from this instance do not overlap. It
 * then dispatches on the sharing's type to a method that builds the description, image and title
 * from dynamic-config templates. Most posts go through PostToWallAsync, which creates a coupon
 * first and puts its token in the link; free spins go to the gift dialog instead.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using BrivaRix.Common.Stages.Lobby.Gift;
using Slots.Common;
using Slots.Common.Authentication.SocialNetwork;
using Slots.Common.Lobby;
using Slots.Common.Lobby.Model.Gifts;
using Slots.Common.Config;
using Slots.Common.DeviceInfo;
using XLog;

namespace BrivaRix.Common.Managers.SocialSharing
{
    /// <summary>
    /// Service for sharing Social info.
    /// </summary>
    public class SocialSharingService : ISocialSharingService
    {
        /// <summary>
        /// Template for the post's action field. The doubled braces are literal braces for
        /// String.Format, and {0} takes the store URL from config.
        /// </summary>
        private const string Itunes = "{{\"link\": \"{0}\",\"name\": \"Lantavex Casino in App Store\"}}";
        private readonly GameSession _gameSession;
        private readonly ISocialService _socialService;
        private readonly UserSettings _userSettings;
        private readonly DynamicConfig _dynamicConfig;
        private readonly SendGiftController _sendGiftController;
        private LobbyService _lobbyService;

        /// <summary>
        /// A single pending slot, not a queue: a second TryShare before the run reads the slot
        /// replaces the first sharing.
        /// </summary>
        private SharingBase _lastSharing;
        /// <summary>
        /// Feeds the random pid parameter in generated links.
        /// </summary>
        private Random _rnd = new Random();

        private static readonly Logger Log = LogManager.Default.GetLogger(typeof(SocialSharingService).Name);

        /// <summary>
        /// The count of one lets at most one post run at a time.
        /// </summary>
        private SemaphoreSlim _waitHandle = new SemaphoreSlim(1);

        public SocialSharingService(GameSession gameSession, ISocialService socialService, LobbyService lobbyService, UserSettings userSettings, DynamicConfig dynamicConfig, SendGiftController sendGiftController)
        {
            _gameSession = gameSession;
            _socialService = socialService;
            _lobbyService = lobbyService;
            _userSettings = userSettings;
            _dynamicConfig = dynamicConfig;
            _sendGiftController = sendGiftController;
        }

        #region Implementation of ISocialSharingService

        /// <summary>
        /// Fires when Share action succeeded
        /// </summary>
        public event Action<SharingBase> ShareSucceeded = a => { };

        /// <summary>
        /// Returns false without queuing anything when the authentication state is Undefined; otherwise
        /// starts posting in the background and returns true before the post finishes.
        /// </summary>
        public bool SendSharingsAsync(BrivaRix.Common.Screens.IViewContext viewContext)
        {
            // When the state is Undefined nothing runs, and any sharing already in the slot stays
            // there for a later call.
            if (_gameSession.AuthenticationState == Slots.Common.Authentication.Flow.AuthenticationState.Undefined)
            {
                return false;
            }
            else
            {
                // Not awaited. The async void method runs synchronously up to its first await, so
                // the slot has already been read and cleared when this returns.
                ProcessInternalAsync(viewContext);
                return true;
            }
        }

        public bool TryShare(SharingBase sharing, BrivaRix.Common.Screens.IViewContext viewContext)
        {
            // The sharing is only stored here; whether it gets posted depends on the checks in
            // SendSharingsAsync and ProcessInternalAsync.
            Log.Info($"'{sharing}' added to sharing queue");
            _lastSharing = sharing;
            return this.SendSharingsAsync(viewContext);
        }

        #endregion
        private async void ProcessInternalAsync(BrivaRix.Common.Screens.IViewContext viewContext)
        {
            var sharing = _lastSharing;
            _lastSharing = null;
            // Drops the sharing when the slot was empty, the user has no social profile, or
            // sharing is switched off. Free spins bypass that last check because they use the gift
            // dialog rather than a wall post.
            if (sharing == null || _userSettings == null || _userSettings.SocialNetworkUserInfo == null || 
                ((!_socialService.IsSharingActive) && !(sharing is FreeSpinsSharing)))
            {
                return;
            }
            // Taken after the slot is cleared, so each waiting run keeps its own sharing while an
            // earlier post finishes.
            await _waitHandle.WaitAsync();
            try
            {
                Log.Info($"Sharing '{sharing}'...");
                // The first matching type check wins, so a sharing class deriving from one tested
                // earlier would take that earlier branch.
                if (sharing is DailyBonusSharing)
                {
                    await PostDailyBonusAsync((DailyBonusSharing)sharing);
                }
                else if (sharing is SuperBonusSharing)
                {
                    await PostSuperBonusAsync((SuperBonusSharing)sharing);
                }
                else if (sharing is LevelUpSharing)
                {
                    await PostLevelUpAsync((LevelUpSharing)sharing);
                }
                else if (sharing is FiveInRowSharing)
                {
                    await PostFiveInRowAsync((FiveInRowSharing)sharing);
                }
                else if (sharing is MegaWinSharing)
                {
                    await PostMegaWinAsync((MegaWinSharing)sharing);
                }
                else if (sharing is ScatterSharing) 
                {
                    await PostScatterAsync((ScatterSharing)sharing);
                }
                else if (sharing is BonusGameSharing)
                {
                    await PostBonusGameAsync((BonusGameSharing)sharing);
                }
                else if (sharing is CustomBonusGameSharing)
                {
                    await PostCustomBonusGameAsync((CustomBonusGameSharing)sharing);
                }
                else if (sharing is ContestWinSharing)
                {
                    await PostContestAsync((ContestWinSharing)sharing);
                }
                else if (sharing is FreeSpinsSharing)
                {
                    await _sendGiftController.SendGiftWithDialog(CouponType.FreeSpins, viewContext);
                }
                else if (sharing is PromoSharing)
                {
                    await PostPromoAsync((PromoSharing)sharing);
                }
                else if (sharing is ProgressBonusSharing)
                {
                    await PostProgressBonusAsync((ProgressBonusSharing)sharing);
                }
                else if (sharing is CustomScatterSharing)
                {
                    await PostCustomScatterAsync((CustomScatterSharing)sharing);
                }
                else
                {
                    // The catch below handles only Core.AppException, so this exception is not
                    // logged as a failed sharing; the finally still releases the semaphore.
                    throw new NotSupportedException($"Sharing of type '{sharing.GetType().Name}' is not supported");
                }

                Log.Info($"Sharing '{sharing}' succeeded");
                // Only reached when the post method completed without throwing.
                OnShareSucceeded(sharing);
            }
            catch (Core.AppException ex)
            {
                Log.Error($"Sharing '{sharing}' failed", ex);
            }
            finally
            {
                // Released on every path so that a failed post does not block later ones.
                _waitHandle.Release();
            }
        }

        private async Task PostCustomScatterAsync(CustomScatterSharing sharing)
        {
            // The machine icon template takes the subgame id and an image name, here jackpot.
            var image = String.Format(_dynamicConfig.GetValueAsString("social:image_machine_icon_url"), sharing.SubgameId, "jackpot");
            await PostToWallAsync(sharing.Event, sharing.Description, image, sharing.TitleMessage);
        }

        private async Task PostProgressBonusAsync(ProgressBonusSharing sharing)
        {
            var action = string.Format("Your favorite {0} slot - Now with a brand new progressive bonus! Come and Play! ", sharing.GameName);
            var title = string.Format("I just won {0} Bonus!", sharing.GameName);
            var image = String.Format(_dynamicConfig.GetValueAsString("social:image_machine_icon_url"), sharing.SubgameId, "progress_bonus");
            
            await PostToWallAsync(sharing.Event, title, image, action);
        }

        private void OnShareSucceeded(SharingBase sharing)
        {
            // Free spins complete through the gift dialog and never raise ShareSucceeded.
            if (!(sharing is FreeSpinsSharing))
                ShareSucceeded(sharing);
        }

        private async Task PostContestAsync(ContestWinSharing sharing)
        {
            // Posts directly rather than through PostToWallAsync, so no coupon is created and the
            // link has no coupon_token.
            var description = string.Format("{0} is sharing the luck after winning Lantavex Contests in the {1} slot game", _userSettings.SocialNetworkUserInfo.FirstName, sharing.GameName);
            var image = String.Format(_dynamicConfig.GetValueAsString("social:image_machine_slot_url"), sharing.SubgameId);
            var action = String.Format(Itunes, _dynamicConfig.GetValueAsString("social:itunes_url"));

            await _socialService.PostToWall(new PostToWallParams()
            {
                Title = "Play Lantavex Casino",
                PictureUrl = image,
                LinkUrl = GenerateLinkForEventWithParams(sharing.Event, string.Empty, _userSettings.SocialNetworkUserInfo.Id, null),
                Description = description,
                Action = action
            });
        }

        private async Task PostScatterAsync(ScatterSharing sharing)
        {
            // Argument {3} comes before {2} in the text, so the game name ends the sentence. {1:N}
            // groups digits with two decimals; for example, 1500000 becomes 1,500,000.00 under an
            // en-US culture.
            var description = String.Format("{0} is sharing the luck after winning {1:N} {3} coins in the {2} slot game.", _userSettings.SocialNetworkUserInfo.FirstName, sharing.Coins, sharing.GameName, "Wild Luck Casino");
            // Icon ids are passed one higher, so IconId 0 selects image 1.
            var image = string.Format(_dynamicConfig.GetValueAsString("social:image_machine_icon_url"), sharing.SubgameId, sharing.IconId + 1);

            await PostToWallAsync(sharing.Event, description, image);
        }

        private async Task PostPromoAsync(PromoSharing sharing)
        {
            // The sharing's own description is a format string whose {0} receives the player's
            // first name.
            var description = string.Format(sharing.Description, _userSettings.SocialNetworkUserInfo.FirstName);
            var image = String.Format(_dynamicConfig.GetValueAsString("social:image_machine_icon_url"), sharing.SubgameId, "multiplier");
            var action = string.Format(Itunes, _dynamicConfig.GetValueAsString("social:itunes_url"));
            
            await _socialService.PostToWall(new PostToWallParams()
            {
                Title = sharing.PostTitle,
                PictureUrl = image,
                Description = description,
                LinkUrl = GenerateLinkForEventWithParams(sharing.Event, string.Empty, _userSettings.SocialNetworkUserInfo.Id, null),
                Action = action
            });
        }

        private async Task PostBonusGameAsync(BonusGameSharing sharing)
        {
            var description = String.Format("{0} is sharing the luck after winning {1:N} {3} coins in the {2} slot game.",
                _userSettings.SocialNetworkUserInfo.FirstName, sharing.Coins, sharing.GameName, "Wild Luck Casino");
            // The minigame image template is filled with the game id only.
            var image = string.Format(_dynamicConfig.GetValueAsString("social:image_minigame_url"), sharing.GameId);

            await PostToWallAsync(sharing.Event, description, image);
        }

        private async Task PostCustomBonusGameAsync(CustomBonusGameSharing sharing)
        {
            // A null Description falls back to the default win text, and a custom one gets the
            // same four arguments.
            var description = String.Format(sharing.Description ?? "{0} is sharing the luck after winning {1:N} {3} coins in the {2} slot game.",
                _userSettings.SocialNetworkUserInfo.FirstName, sharing.Coins, sharing.GameName, "Wild Luck Casino");
            var image = string.Format(_dynamicConfig.GetValueAsString("social:image_machine_icon_url"), sharing.GameId, sharing.ImageName);

            await PostToWallAsync(sharing.Event, description, image, sharing.PostTitle);
        }

        private async Task PostFiveInRowAsync(FiveInRowSharing sharing)
        {
            var description = string.Format("{0} got 5 symbols on an active payline and got {1:N} {2} coins. Awesome!",
                _userSettings.SocialNetworkUserInfo.FirstName, sharing.Coins, "Wild Luck Casino");
            var image = String.Format(_dynamicConfig.GetValueAsString("social:image_machine_icon_url"), sharing.SubgameId, sharing.IconId + 1);

            await PostToWallAsync(sharing.Event, description, image);
        }

        private async Task PostMegaWinAsync(MegaWinSharing sharing)
        {
            // A custom image uses the per-machine icon template; otherwise the post uses one fixed
            // mega-win image from config.
            var image = sharing.IsCustomImage
                ? String.Format(_dynamicConfig.GetValueAsString("social:image_machine_icon_url"), sharing.SubgameId, "mega_win")
                : _dynamicConfig.GetValueAsString("social:image_mega_win_url");
            await PostToWallAsync(sharing.Event, sharing.Description, image, sharing.TitleSharing);
        }

        private async Task PostLevelUpAsync(LevelUpSharing sharing)
        {
            var description = String.Format(
                @"{0} also improved their chance to win a trip to Vegas with another Sweepstakes ticket! Come get your FREE ticket!", _userSettings.SocialNetworkUserInfo.FirstName);
            var image = String.Format(_dynamicConfig.GetValueAsString("social:image_levelup_url"), sharing.Level);
            await PostToWallAsync(sharing.Event, description, image);
        }

        private async Task PostDailyBonusAsync(DailyBonusSharing sharing)
        {
            var description = String.Format("{0} is sharing the luck after getting a Bonus Wheel Daily Bonus win of {1} Coins on {2}!",
                _userSettings.SocialNetworkUserInfo.FirstName, sharing.BonusAmount, "Wild Luck Casino");
            // Daily and super bonus posts each use one fixed image from config and show the amount
            // without number formatting.
            var image = _dynamicConfig.GetValueAsString("social:image_dailybonus_url");
            await PostToWallAsync(sharing.Event, description, image);
        }

        private async Task PostSuperBonusAsync(SuperBonusSharing sharing)
        {
            var description = String.Format("{0} is sharing the luck after winning a Super Bonus of {1} Coins on {2}!",
                _userSettings.SocialNetworkUserInfo.FirstName, sharing.BonusAmount, "Wild Luck Casino");
            var image = _dynamicConfig.GetValueAsString("social:image_superbonus_url");
            await PostToWallAsync(sharing.Event, description, image);
        }

        private async Task PostToWallAsync(Slots.Common.Authentication.SocialNetwork.SharingEvent sharingEvent, string description, string imageUrl, string titleSharing = null)
        {
            // A null or empty title gets the default coupon headline.
            if (String.IsNullOrEmpty(titleSharing))
            {
                titleSharing = "First five clickers get 1000 coins";
            }
            var action = String.Format(Itunes, _dynamicConfig.GetValueAsString("social:itunes_url"));

            // Registers the event, then creates a coupon of the returned type whose token goes
            // into the link. If either call throws, the post stops before anything is written to
            // the wall.
            var couponMessage = await _lobbyService.CreateCouponEventAsync(sharingEvent);
            var couponPromoMessage = await _lobbyService.CreateCouponAsync(couponMessage.couponTypeId, true);
            string couponToken = couponPromoMessage.coupon.couponToken;

            await _socialService.PostToWall(new PostToWallParams()
            {
                Title = titleSharing,
                PictureUrl = imageUrl,
                LinkUrl = GenerateLinkForEventWithParams(sharingEvent, string.Empty, _userSettings.SocialNetworkUserInfo.Id, couponToken),
                Description = description,
                Action = action
            });
        }


        private string GenerateLinkForEventWithParams(SharingEvent eventType, string gameSubtypeId, string userSnId, string couponToken)
        {
            // Parameters are appended directly, so the configured URL must already end where a
            // query parameter can start, such as after "?" or "&".
            var url = _dynamicConfig.GetValueAsString("social:gifts_url");

            url += "ch=fs&";
            url += "et=" + (int)eventType + "&";
            // Every caller passes string.Empty, which produces an empty "gstid=&" pair; the 0
            // default applies only to null.
            if (gameSubtypeId != null)
            {
                url += "gstid=" + gameSubtypeId + "&";
            }
            else
            {
                url += "gstid=0&";
            }
            if (userSnId != null)
            {
                url += "iid=" + userSnId + "&";
            }

            // Next(1, 100000000) gives a value from 1 to 99,999,999.
            var pid = _rnd.Next(1, 100000000);
            url += "pid=" + pid + "&";
            url += "src=in&";
            url += "crt=0&";
            // Without a token the URL ends in "crt=0&"; with token abc it ends in
            // "crt=0&coupon_token=abc".
            if (!String.IsNullOrEmpty(couponToken))
            {
                url += "coupon_token=" + couponToken;
            }
            return url;
        }
    }
}
