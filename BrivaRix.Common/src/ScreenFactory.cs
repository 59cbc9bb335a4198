/*
 * Builds and loads the screens, popups and panels the app shows, one method per screen. Most of
 * them go through Get: it can show a global overlay, then GetPopup runs the screen's constructor
 * and Load on a thread-pool task and returns the loaded instance. Many text-only dialogs are a
 * GenericPopup fetched the same way and filled through chained WithTitle, WithText and WithButtons
 * calls. Three objects persist between calls: the daily bonus screen until
 * ReleaseDailyBonusScreen, one preloaded lobby until LobbyScreen takes it, and a lazily created
 * game icon factory that is registered with the event aggregator. Screens for jackpot and deposit
 * box content return null instead of a task when the resource manager has no content manager for
 * that feature.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using BrivaRix.Common.FeaturesChecker;
using BrivaRix.Common.Managers.Plugins;
using BrivaRix.Common.Managers.TotalRewardSocial;
using BrivaRix.Common.Screens;
using BrivaRix.Common.Screens.Contests;
using BrivaRix.Common.Screens.DailyBonus;
using BrivaRix.Common.Screens.DepositBox;
using BrivaRix.Common.Screens.DOS;
using BrivaRix.Common.Screens.Jackpot;
using BrivaRix.Common.Screens.Lobby;
using BrivaRix.Common.Screens.MGAP;
using BrivaRix.Common.Screens.Popups;
using BrivaRix.Common.Screens.Popups.AccountRestore;
using BrivaRix.Common.Screens.Popups.Contests;
using BrivaRix.Common.Screens.Popups.FacebookReward;
using BrivaRix.Common.Screens.Popups.Friends;
using BrivaRix.Common.Screens.Popups.Gift;
using BrivaRix.Common.Screens.Popups.LevelUp;
using BrivaRix.Common.Screens.Popups.Merge;
using BrivaRix.Common.Screens.Popups.MysteryGift;
using BrivaRix.Common.Screens.Popups.ServerSelection;
using BrivaRix.Common.Screens.Popups.SuperBonus;
using BrivaRix.Common.Screens.Popups.TotalRewardSocial;
using BrivaRix.Common.Screens.SuperBonus;
using Evtero;
using Evtero.Content;
using Slots.Common;
using Slots.Common.Authentication.SocialNetwork;
using Slots.Common.Cache;
using Slots.Common.Config;
using Slots.Common.Content;
using Slots.Common.DeviceInfo;
using Slots.Common.Helpers;
using Slots.Common.Lobby.Model.Gifts;
using Slots.Common.Lobby.Model.Payments;
using Slots.Common.Machines;
using Slots.Common.Navigation;
using Slots.Common.Plugin;
using Slots.Common.RemoteAssets;
using Slots.Common.Utils;
using XLog;

namespace BrivaRix.Common
{
    /// <summary>
    /// Central factory behind IScreenFactory: it holds the services that screens need in their
    /// constructors, so callers only supply per-screen arguments such as a slot's own content
    /// manager or scene path.
    /// </summary>
    public class ScreenFactory : IDisposable, IScreenFactory
    {
        private readonly FeaturesChecker.FeaturesChecker _featuresChecker;
        private readonly GameSession _gameSession;
        private readonly CoinsAnimator _coinsAnimator;
        private readonly UserSettings _userSettings;
        private readonly DynamicConfig _config;
        private readonly IBrowser _browser;
        /// <summary>
        /// Cache manager passed to the buy-coins popups and to the HttpContentManager created for
        /// the personal offer popup.
        /// </summary>
        private readonly CacheManager _streamManager;
        private readonly PluginsManager _pluginsManager;
        private readonly IMachineManager _machineManager;
        private readonly NavigationStackService _navigationStackService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IUserAvatarLoader _userAvatarLoader;
        private readonly ResourceManager _resourceManager;
        private readonly IClipboardManager _clipboardManager;
        private readonly VirtualKeyboardController _virtualKeyboardController;
        private readonly IDeviceInfo _deviceInfo;
        private readonly DownloadAssetsController _downloadAssetsController;

        /// <summary>
        /// Cached daily bonus screen: created and loaded by PreInitDailyBonus, returned by
        /// DailyBonus, and disposed and cleared only by ReleaseDailyBonusScreen.
        /// </summary>
        private DailyBonusScreen _dailyBonus;
        /// <summary>
        /// Lobby built ahead of time by PreLoadLobbyScreen; LobbyScreen hands it out and sets this
        /// back to null, so each preloaded instance is returned at most once.
        /// </summary>
        private ILobbyScreen _preloadedLobbyScreen;
        private ISpecialAssetsManager _specialAssetsManager;
        private ISocialService _socialService;
        /// <summary>
        /// Created on the first GetGameIconFactory call and replaced by UpdateGameIconFactory. The
        /// machine popups read this field directly, so they get null here unless GetGameIconFactory
        /// has already run.
        /// </summary>
        private IGameIconFactory _gameIconFactory;
        private readonly BrivaRixGame _game;


        /// <summary>
        /// Only stores the dependencies; nothing is created or loaded here. Content loading starts
        /// in Initialize, in the preload methods and in each builder.
        /// </summary>
        public ScreenFactory(FeaturesChecker.FeaturesChecker featuresChecker, GameSession gameSession, CoinsAnimator coinsAnimator, UserSettings userSettings,
            DynamicConfig config, IBrowser browser, CacheManager streamManager, PluginsManager pluginsManager, IMachineManager machineManager, NavigationStackService navigationStackService, IEventAggregator eventAggregator,
            IUserAvatarLoader userAvatarLoader, ResourceManager resourceManager, IClipboardManager clipboardManager, VirtualKeyboardController virtualKeyboardController, IDeviceInfo deviceInfo, ISpecialAssetsManager specialAssetsManager,
            ISocialService socialService, BrivaRixGame game, DownloadAssetsController downloadAssetsController)
        {
            _featuresChecker = featuresChecker;
            _gameSession = gameSession;
            _coinsAnimator = coinsAnimator;
            _userSettings = userSettings;
            _config = config;
            _browser = browser;
            _streamManager = streamManager;
            _pluginsManager = pluginsManager;
            _machineManager = machineManager;
            _navigationStackService = navigationStackService;
            _eventAggregator = eventAggregator;
            _userAvatarLoader = userAvatarLoader;
            _resourceManager = resourceManager;
            _clipboardManager = clipboardManager;
            _virtualKeyboardController = virtualKeyboardController;
            _deviceInfo = deviceInfo;
            _specialAssetsManager = specialAssetsManager;
            _socialService = socialService;
            _game = game;
            _downloadAssetsController = downloadAssetsController;
        }

        public void Initialize()
        {
            _resourceManager.GetPopupContentManager().Load<Evtero.Graphics.Texture2D>("atlas.png"); //try to avoid extra gl_flush in scene management
        }

        /// <summary>
        /// Reconnect popup built from the shared popup content manager, with the global overlay
        /// shown while it loads.
        /// </summary>
        public async Task<ReconnectPopup> SomethingWentWrong()
        {
            return await Get(() => new ReconnectPopup(_resourceManager.GetPopupContentManager()));
        }

        public async Task<AreYouSurePopup> SbrAreYouSurePopup(double maxWin, double sbrPrice)
        {
            // Passes false, so no global overlay covers the screen while this popup loads; both
            // amounts are handed unchanged to the popup's constructor.
            return await Get(() => new AreYouSurePopup(_resourceManager.GetPopupContentManager(), maxWin, sbrPrice), false);
        }

        public async Task<TryAgainPopup> SbrTryAgainPopup()
        {
            return await Get(() => new TryAgainPopup(_resourceManager.GetPopupContentManager()));
        }

        public async Task<AppSoftUpdatePopup> AppSoftUpdatePopup()
        {
            return await Get(() => new AppSoftUpdatePopup(_resourceManager.GetPopupContentManager()));            
        }

        public async Task<AppForceUpdatePopup> AppForceUpdatePopup()
        {
            return await Get(() => new AppForceUpdatePopup(_resourceManager.GetPopupContentManager()));
        }

        /// <summary>
        /// Each generic builder awaits a fresh GenericPopup and then sets title, text and buttons
        /// on that same object. An empty title string is passed where the popup has no heading, and
        /// every text argument is passed as its own string.
        /// </summary>
        public async Task<GenericPopup> PPUpgradedPopup()
        {
            return (await GetGenericPopup()).WithTitle("")
                                            .WithText("Payment system is being upgraded", " and will be available soon.")
                                            .WithButtons("OK");
        }

        /// <summary>
        /// canRetry changes only the label of the single button: the default true gives RETRY,
        /// false gives OK.
        /// </summary>
        public async Task<GenericPopup> NoInternetConnectionPopup(bool canRetry = true)
        {
            return (await GetGenericPopup()).WithTitle("ERROR!")
                                            .WithText("No Internet available.")
                                            .WithButtons(canRetry ? "RETRY" : "OK");
        }

        public async Task<GenericPopup> OfferIsNotValidRightNow()
        {
            return (await GetGenericPopup()).WithTitle("Aw, shucks!")
                                            .WithText("This offer is not valid right now!")
                                            .WithButtons("OK");
        }

        public async Task<GenericPopup> PurchaseRestoredPopup()
        {
            return (await GetGenericPopup()).WithTitle("")
                                            .WithText("Your transaction has completed.", "Enjoy your purchase.")
                                            .WithButtons("OK");
        }

        public async Task<GenericPopup> NotEnoughStoragePopup()
        {
            return (await GetGenericPopup()).WithTitle("")
                                            .WithText("Please free up some space on your device", "for a better gaming experience.")
                                            .WithButtons("OK");
        }

        public async Task<GenericPopup> PurchaseSuccessfulPopup()
        {
            return (await GetGenericPopup()).WithTitle("Thanks!")
                                            .WithText("Your transaction was successful.", "Good luck!")
                                            .WithButtons("OK");
        }

        public async Task<GenericPopup> PurchaseInProgressPopup()
        {
            return (await GetGenericPopup()).WithTitle("")
                                            .WithText("Your request is being processed. Please wait.")
                                            .WithButtons("OK");
        }

        public async Task<GenericPopup> PurchaseFailedPopup()
        {
            return (await GetGenericPopup()).WithTitle("Oops.")
                                            .WithText("There was an error with your transaction.", "Please try again.")
                                            .WithButtons("OK");
        }

        public async Task<GenericPopup> UpdateGooglePlayStorePopup()
        {
            return (await GetGenericPopup()).WithTitle("")
                                            .WithText("Payment is not possible on this device.", "Please update your Google Play version.")
                                            .WithButtons("OK");
        }

        /// <summary>
        /// errorTitle defaults to an empty string, so a caller that passes only the error text gets
        /// an untitled popup with one OK button.
        /// </summary>
        public async Task<GenericPopup> DeeplinkBonusErrorPopup(string errorText, string errorTitle = "")
        {
            return (await GetGenericPopup()).WithTitle(errorTitle)
                                            .WithText(errorText)
                                            .WithButtons("OK");
        }

        /// <summary>
        /// The amount is shortened with ToShortenedString, then a suffix is chosen from the coupon
        /// type: FreeSpins and InvitationFreeSpins get the spins wording, and every other coupon
        /// type gets the coins-added wording.
        /// </summary>
        public async Task<GenericPopup> DeeplinkBonusPopup(long amount, CouponType couponType)
        {
            return (await GetGenericPopup()).WithTitle("Awesome!")
                                            .WithText(amount.ToShortenedString() +
                                                (couponType == CouponType.FreeSpins || couponType == CouponType.InvitationFreeSpins ? " spins are available." : " coins added to your balance."))
                                            .WithButtons("OK");
        }

        /// <summary>
        /// Two buttons are set, DOWNLOAD first and CANCEL second, so callers that react to the
        /// chosen button depend on this order.
        /// </summary>
        public async Task<GenericPopup> DownloadOnMeteredConnection()
        {
            return (await GetGenericPopup()).WithTitle("DOWNLOAD TIP!")
                                            .WithText("You are connected to your cellular network.", "It's recommended to switch", "to WiFi to download games.")
                                            .WithButtons("DOWNLOAD", "CANCEL");
        }
        
        /// <summary>
        /// string.Format puts the app name into the second text string; the first string is passed
        /// as it is.
        /// </summary>
        public async Task<GenericPopup> UpdateToPlay()
        {
            return (await GetGenericPopup()).WithTitle("UPDATE TO PLAY")
                                            .WithText("In order to play this game you need to", string.Format("update your {0} application", "Wild Luck Casino"))
                                            .WithButtons("UPDATE NOW");
        }

        public async Task<GenericPopup> UpdateIsRequiredPopup()
        {
            return (await GetGenericPopup()).WithTitle("Version support")
                                            .WithText("Your application version is no longer supported and", "must update. Don't worry about your balance and xp", "as they will be translated to the updated version.")
                                            .WithButtons("Update");
        }

        public async Task<GenericPopup> UpdateIsRecommendedPopup()
        {
            // Two buttons, Update then Later, unlike the forced-update variant above, which offers
            // only Update.
            return (await GetGenericPopup()).WithTitle("New game version")
                                            .WithText("A new game version is now available.", "Please update your current version.")
                                            .WithButtons("Update", "Later");
        }

        public async Task<GenericPopup> ExitPopup()
        {
            // The title is built with string.Format so the app name appears in the question; the
            // buttons are Exit then Cancel.
            return (await GetGenericPopup()).WithTitle(string.Format("Exit {0}?", "Wild Luck Casino"))
                                            .WithText("Are you sure you want to exit the application?")
                                            .WithButtons("Exit", "Cancel");
        }

        /// <summary>
        /// Exposed as a property, so every read of it starts a new load and returns a new popup
        /// task; a caller that reads it twice builds two popups.
        /// </summary>
        public Task<CallToRatePopup> CallToRatePopup
        {
            get { return Get(() => new CallToRatePopup(_resourceManager.GetPopupContentManager())); }
        }

        /// <summary>
        /// Same behaviour as CallToRatePopup: each property read builds and loads a new merge popup
        /// with the overlay shown.
        /// </summary>
        public Task<MergeNewUserPopup> MergeNewUserPopup
        {
            get { return Get(() => new MergeNewUserPopup(_resourceManager.GetPopupContentManager())); }
        }

        public Task<MergeOldUserPopup> MergeOldUserPopup
        {
            get { return Get(() => new MergeOldUserPopup(_resourceManager.GetPopupContentManager())); }
        }

        public async Task<GenericPopup> MergeLimitReachedPopup()
        {
            return (await GetGenericPopup()).WithTitle("")
                                            .WithText(
                                                "Sorry... you have reached your merge limit.",
                                                "Your Facebook and mobile balance",
                                                "can not be merged.")
                                            .WithButtons("OK");
        }

        public async Task<GenericPopup> PlayingAroundPopup()
        {
            return (await GetGenericPopup()).WithTitle("PLAYING AROUND?")
                                            .WithText(
                                                "You're playing on multiple platforms.",
                                                "To prevent errors, close one to continue.")
                                            .WithButtons("OK");
        }

        public async Task<GenericPopup> FeatureOnTheWay()
        {
            return (await GetGenericPopup()).WithTitle("DOWNLOAD IS IN PROGRESS")
                                            .WithText(
                                                "Your feature is currently downloading",
                                                "and will be available soon.")
                                            .WithButtons("OK");
        }

        /// <summary>
        /// Returns the task from Get directly instead of awaiting it; callers receive the same
        /// loaded popup either way.
        /// </summary>
        public Task<GiftFreeSpinsPopup> GiftFreeSpinsPopup()
        {
            return Get(() => new GiftFreeSpinsPopup(_resourceManager.GetPopupContentManager()));
        }

        public async Task<GenericPopup> RestorationTokenExpired()
        {
            return (await GetGenericPopup()).WithTitle("")
                                            .WithText("Your token is expired", "Please request a new token.")
                                            .WithButtons("OK");
        }

        public async Task<GenericPopup> RestorationTokenWasAlreadyUsed()
        {
            return (await GetGenericPopup()).WithTitle("")
                                            .WithText("This token has already been used.", "Please request a new token.")
                                            .WithButtons("OK");
        }

        public async Task<GenericPopup> RestorationTokenSameDevice()
        {
            return (await GetGenericPopup()).WithTitle("")
                                            .WithText(
                                                "You can't use the token on this device.",
                                                "Tokens are only used to move your account",
                                                "details to another device.")
                                            .WithButtons("OK");
        }

        public async Task<GenericPopup> ClipboardSuccessPopup()
        {
            return (await GetGenericPopup()).WithTitle("")
                                            .WithText("Successfully copied to clipboard")
                                            .WithButtons("OK");
        }

        public async Task<GenericPopup> AccountSuccessfullyRestoredPopup()
        {
            return (await GetGenericPopup()).WithTitle("")
                                            .WithText("Your account details have been restored", "on this device!")
                                            .WithButtons("OK");
        }

        public async Task<GenericPopup> MGAPDuringBonusGame()
        {
            return (await GetGenericPopup()).WithTitle("")
                                            .WithText("Finish Bonus Game", "to play MGAP!")
                                            .WithButtons("OK");
        }

        public async Task<GenericPopup> AccountRestoredOnAnotherDevicePopup()
        {
            return (await GetGenericPopup()).WithText(
                                                "Your account details - including your balance ",
                                                "and level - were moved to a new device. ",
                                                "A new account will be created on this device.")
                                            .WithTitle("")
                                            .WithButtons("OK");
        }

        public async Task<GenericPopup> SessionExpiredPopup()
        {
            return (await GetGenericPopup()).WithTitle("SESSION EXPIRED")
                                            .WithText(
                                                "Your session has expired.",
                                                "To prevent errors, game will automatically relogin.")
                                            .WithButtons("OK");
        }

        public async Task<GenericPopup> AllFriendsAreInGamePopup()
        {
            return (await GetGenericPopup()).WithText(
                                                "It seems you are with a great company.",
                                                string.Format("All your friends are already playing {0}!", "Wild Luck Casino"))
                                            .WithTitle("NOBODY TO INVITE")
                                            .WithButtons("OK");
        }

        public async Task<GenericPopup> GiftsAreSentToAllFriendsPopup()
        {
            return (await GetGenericPopup()).WithText(
                                                "You already sent gifts to all your friends today",
                                                "Come back tomorrow to send some more.")
                                            .WithTitle("CAN'T SEND GIFTS")
                                            .WithButtons("OK");
        }

        /// <summary>
        /// Passes this factory into the popup together with the avatar loader and clipboard
        /// manager, so the settings popup has this factory's builders available.
        /// </summary>
        public Task<SettingsPopup> SettingsPopup()
        {
            return Get(() => new SettingsPopup(_resourceManager.GetPopupContentManager(), this, _userAvatarLoader, _clipboardManager));
        }

        public Task<AccountRestorePopup> AccountRestorePopup()
        {
            return Get(() => new AccountRestorePopup(_resourceManager.GetPopupContentManager(), _virtualKeyboardController));
        }

        /// <summary>
        /// Uses the caller's content manager and scene path instead of the shared popup content
        /// manager, and shows no overlay while loading.
        /// </summary>
        public Task<StartSlotPopup> StartSlotPopup(IContentManager contentManager, string scenePath)
        {
            return Get(() => new StartSlotPopup(contentManager, scenePath), false);
        }

        public Task<EnterCodePopup> EnterCodePopup()
        {
            return Get(() => new EnterCodePopup(_resourceManager.GetPopupContentManager(), _virtualKeyboardController));
        }

        public Task<TokenSentPopup> TokenSentPopup()
        {
            return Get(() => new TokenSentPopup(_resourceManager.GetPopupContentManager()));
        }

        public Task<AboutPopup> AboutPopup()
        {
            // The about popup receives user settings, dynamic config, browser, game session and
            // device info in addition to the popup content manager.
            return Get(() => new AboutPopup(_userSettings, _config, _browser, _resourceManager.GetPopupContentManager(), _gameSession, _deviceInfo));
        }

        public Task<CouponCollectionPopup> CouponCollectionPopup()
        {
            return Get(() => new CouponCollectionPopup(_resourceManager.GetPopupContentManager()));
        }

        public Task<LogoutPopup> LogoutPopup()
        {
            return Get(() => new LogoutPopup(_resourceManager.GetPopupContentManager()));
        }

        /// <summary>
        /// Built with no content manager argument, unlike most popups here.
        /// </summary>
        public Task<WelcomePopup> WelcomePopup()
        {
            return Get(() => new WelcomePopup());
        }

        public Task<BeSocialPopup> BeSocialPopup()
        {
            return Get(() => new BeSocialPopup(_resourceManager.GetPopupContentManager()));
        }

        public Task<WhyPopup> WhyPopup()
        {
            return Get(() => new WhyPopup(_resourceManager.GetPopupContentManager()));
        }

        public Task<InsufficientFundsPopup> InsufficientFundsPopup()
        {
            return Get(() => new InsufficientFundsPopup(_resourceManager.GetPopupContentManager()));
        }

        public Task<OutOfCoinsPopup> OutOfCoinsPopup()
        {
            return Get(() => new OutOfCoinsPopup(_resourceManager.GetPopupContentManager()));
        }

        public Task<ContestWelcomePopup> ContestWelcomePopup()
        {
            return Get(() => new ContestWelcomePopup(_resourceManager.GetPopupContentManager()));
        }

        /// <summary>
        /// Forwards the caller's TRS controller, currency list, level, multiplier and MGAP flag,
        /// plus this factory's cache manager, to the popup constructor.
        /// </summary>
        public Task<BuyCoinsPopup> BuyCoinsPopup(ITrsController trsController, List<CoinsCurrencyInfo> currencyInfos, int userLevel, double trsMultiplier, bool mgapEnabled)
        {
            return Get(() => new BuyCoinsPopup(_resourceManager.GetPopupContentManager(), _streamManager, trsController, currencyInfos, userLevel, trsMultiplier, mgapEnabled));
        }

        public Task<NewBuyCoinsPopup> NewBuyCoinsPopup(ITrsController trsController, IList<CoinsCurrencyInfo> currencyInfos, int userLevel, double trsMultiplier, bool mgapEnabled, bool newTrsView)
        {
            // Same arguments as BuyCoinsPopup plus newTrsView, and the currency list is taken as
            // IList instead of List.
            return Get(() => new NewBuyCoinsPopup(_resourceManager.GetPopupContentManager(), _streamManager, trsController, currencyInfos, userLevel, trsMultiplier, mgapEnabled, newTrsView));
        }

        public Task<PersonalOfferPopup> PersonalOfferPopup()
        {
            // A new HttpContentManager is created from the game and the cache manager each time
            // this popup is built, and is passed in next to the shared popup content manager.
            return Get(() => new PersonalOfferPopup(_resourceManager.GetPopupContentManager(), new HttpContentManager(_game, _streamManager)));
        }

        public Task<PurchaseSuccessfullPopup> PurchaseSuccessfullPopup()
        {
            return Get(() => new PurchaseSuccessfullPopup(_resourceManager.GetPopupContentManager()));
        }

        public Task<NewLevelUpPopup> NewLevelUpPopup()
        {
            // Uses the level-up content manager rather than the shared popup one.
            return Get(() => new NewLevelUpPopup(_resourceManager.GetLevelUpContentManager()));
        }

        public Task<BonusRecoveryPopup> BonusRecoveryPopup(IContentManager contentManager)
        {
            return Get(() => new BonusRecoveryPopup(_resourceManager.GetPopupContentManager()));
        }

        public Task<BuyDoubleXpPopup> BuyDoubleXpPopup()
        {
            return Get(() => new BuyDoubleXpPopup(_resourceManager.GetPopupContentManager()));
        }

        public Task<MysteryBoxNotification> MysteryBox()
        {
            return Get(() => new MysteryBoxNotification(), false);
        }

        public Task<MysteryGiftPopup> GetMysteryGiftPopup()
        {
            return Get(() => new MysteryGiftPopup());
        }

        public Task<BuyPayToReplayPopup> BuyPayToReplayPopup()
        {
            // Uses the pay-to-replay content manager rather than the shared popup one.
            return Get(() => new BuyPayToReplayPopup(_resourceManager.GetPayToReplayPopupContentManager()));
        }

        public Task<DoubleXpEndPopup> DoubleXpEndPopup()
        {
            return Get(() => new DoubleXpEndPopup(_resourceManager.GetPopupContentManager()));
        }

        public Task<MachineDownloadingPopup> MachineDownloadingPopup()
        {
            return Get(() => new MachineDownloadingPopup(_resourceManager.GetPopupContentManager()));
        }

        public Task<MachineDownloadPopup> MachineDownloadPopup()
        {
            return Get(() => new MachineDownloadPopup(_resourceManager.GetPopupContentManager()));
        }

        public Task<MachineRemovePopup> MachineRemovePopup()
        {
            return Get(() => new MachineRemovePopup(_resourceManager.GetPopupContentManager()));
        }

        public Task<BuyMachinePopup> BuyMachinePopup(int gameSubTypeId)
        {
            // Reads _gameIconFactory directly instead of calling GetGameIconFactory, so the icon
            // factory must already have been created for the popup to receive one.
            return Get(() => new BuyMachinePopup(_resourceManager.GetPopupContentManager(), _gameIconFactory, gameSubTypeId));
        }

        public Task<MachinePurchasedPopup> MachinePurchasedPopup()
        {
            return Get(() => new MachinePurchasedPopup(_resourceManager.GetPopupContentManager(), _gameIconFactory));
        }

        public Task<KeepFavoriteGamesPopup> KeepFavoriteGamesPopup()
        {
            return Get(() => new KeepFavoriteGamesPopup(_resourceManager.GetPopupContentManager()));
        }

        public Task<MachineManagementInfoPopup> MachineManagementInfoPopup()
        {
            return Get(() => new MachineManagementInfoPopup(_resourceManager.GetPopupContentManager()));
        }

        public Task<SuperBonusInfoPopup> SuperBonusInfoPopup()
        {
            return Get(() => new SuperBonusInfoPopup(_resourceManager.GetPopupContentManager()));
        }

        public async Task<GenericPopup> CannotRemoveMachinePopup(string gameName)
        {
            // The caller's game name is formatted into the first text string; the other two
            // strings are passed unchanged.
            return (await GetGenericPopup()).WithTitle("CAN NOT BE REMOVED!")
                                            .WithText(string.Format("{0} can not be removed.", gameName), "You can remove any other game", "by tapping and holding the icon.")
                                            .WithButtons("OK");
        }

        public Task<NewMachineUnlockedPopup> NewGameUnlockedPopup()
        {
            return Get(() => new NewMachineUnlockedPopup(_resourceManager.GetPopupContentManager(), _gameIconFactory));
        }

        public Task<FriendsPickerPopup> FriendsPickerPopup()
        {
            // Friends content manager plus this factory, so the picker has this factory's builders
            // available.
            return Get(() => new FriendsPickerPopup(_resourceManager.GetFriendsContentManager(), this));
        }

        public Task<GiftPopup> GiftPopup()
        {
            return Get(() => new GiftPopup(_resourceManager.GetFriendsContentManager()));
        }

        public Task<BigWinPopup> BigWinPopup()
        {
            // Win celebration popups pass false, so they load without the global overlay covering
            // the screen.
            return Get(() => new BigWinPopup(), false);
        }

        public Task<MegaWinPopup> MegaWinPopup()
        {
            return Get(() => new MegaWinPopup(), false);
        }

        public Task<CustomExtraWinPopup> CustomExtraWinPopup(IContentManager contentManager, string path, string stateAnim)
        {
            // The sharing flags are read inside the lambda, so their values are taken when the
            // popup is built on the background task, not when this method is called.
            return Get(() => new CustomExtraWinPopup(contentManager, path, stateAnim, _socialService.IsSharingActive, _socialService.IsSharingEnabled()), false);
        }

        public Task<FiveOfKind> FiveOfKindePopup()
        {
            return Get(() => new FiveOfKind(), false);
        }

        public Task<Paytable> Paytable(IContentManager contentManager)
        {
            return Get(() => new Paytable(contentManager));
        }

        public Task<Paytable> PaytableWithPromo(IContentManager contentManager, string scenePath)
        {
            return Get(() => new Paytable(contentManager, scenePath));
        }

        public Task<Paytable> PaytableWithLocks(IContentManager contentManager, int availableLinesCount, int maxLinesCount)
        {
            // Get is given Paytable explicitly so that the PaytableWithLocks instance comes back
            // typed as its base Paytable; no overlay is shown.
            return Get<Paytable>(() => new PaytableWithLocks(contentManager, availableLinesCount, maxLinesCount), false);
        }

        public Task<RandomMultiplierPromoWinPopup> RandomMultiplierPromoWinPopup(IContentManager contentManager, string scenePath)
        {
            return Get(() => new RandomMultiplierPromoWinPopup(contentManager, scenePath));
        }

        public Task<NKindeInRowPopup> NKindeInRowPopup(IContentManager contentManager, string scenePath)
        {
            return Get(() => new NKindeInRowPopup(contentManager, scenePath));
        }

        public Task<StartReSpinPopup> StartReSpinsPopup(IContentManager contentManager, string scene)
        {
            return Get(() => new StartReSpinPopup(contentManager, scene));
        }

        public Task<StartFreeSpinsPopup> StartFreeSpinsPopup(IContentManager contentManager, string scene)
        {
            return Get(() => new StartFreeSpinsPopup(contentManager, scene));
        }

        public Task<EndFreeSpinsPopup> EndFreeSpinsPopup(IContentManager contentManager)
        {
            // The overload without a scene argument uses a fixed free-spins scene path; the
            // overload below takes the scene from the caller.
            return Get(() => new EndFreeSpinsPopup(contentManager, _socialService.IsSharingEnabled(), "slot/popups/freespins/scene.object"));
        }

        public Task<EndFreeSpinsPopup> EndFreeSpinsPopup(IContentManager contentManager, string scene)
        {
            return Get(() => new EndFreeSpinsPopup(contentManager, _socialService.IsSharingEnabled(), scene));
        }

        public Task<IsSharingFreeSpinsPopup> IsSharingFreeSpinsPopup()
        {
            return Get(() => new IsSharingFreeSpinsPopup(_resourceManager.GetPopupContentManager()));
        }

        public Task<EndScatterPopup> EndScatterPopup(IContentManager contentManager)
        {
            return Get(() => new EndScatterPopup(contentManager, _socialService.IsSharingEnabled(), _socialService.IsSharingActive));
        }

        public Task<EndProgressBonusPopup> EndProgressBonusPopup(IContentManager contentManager)
        {
            return Get(() => new EndProgressBonusPopup(contentManager, _socialService.IsSharingActive, _socialService.IsSharingEnabled()), false);
        }

        public Task<FreeDoubleXpPopup> FreeDoubleXpPopup()
        {
            return Get(() => new FreeDoubleXpPopup(_resourceManager.GetPopupContentManager()));
        }

        /// <summary>
        /// Builds and loads the daily bonus screen only if none is cached, on the calling thread. A
        /// second call does nothing until ReleaseDailyBonusScreen has cleared the field.
        /// </summary>
        public void PreInitDailyBonus()
        {
            if (_dailyBonus == null)
            {
                // The profiler scope covers both construction and Load, and the label and
                // Log.Trace callback are handed to the profiler so the timing is written to the
                // trace log.
                using (StopwatchHelper.Profile("Dailybonus preinit", m => Log.Trace(m)))
                {
                    // The sharing flag is read once here and passed to the screen, so later
                    // changes to it do not reach an already cached screen.
                    _dailyBonus = new DailyBonusScreen(_resourceManager.CommonContentManager, _featuresChecker, _socialService.IsSharingEnabled());
                    _dailyBonus.Load();
                }
            }
        }

        public virtual Task<MGAPScreen> MGAPScreen()
        {
            // Virtual like the other lobby-level builders, so a derived factory can supply its own
            // screen; loaded through Get with the overlay shown.
            return Get(() => new MGAPScreen(_resourceManager.CommonContentManager, _userSettings, _featuresChecker));
        }

        public Task<EligibilityScreen> EligibilityScreen()
        {
            // GetContentManager returns null when jackpot content is not available; in that case
            // this method returns null rather than a task, so callers must check before awaiting.
            var contentManager = _resourceManager.GetContentManager(RemoteFetureTypes.jackpot);
            // GetGameIconFactory creates the shared icon factory if needed, unlike the machine
            // popups that read the field directly.
            return contentManager == null ? null : Get(() => new EligibilityScreen(contentManager, GetGameIconFactory()));
        }

        public Task<JackpotTopPanel> JackpotTopPanel()
        {
            var contentManager = _resourceManager.GetContentManager(RemoteFetureTypes.jackpot);
            // CreateAspectSpecificName fills the {0} in the scene name pattern for the current
            // device screen, so the top bar scene matches the screen's aspect.
            return contentManager == null ? null : Get(() => new JackpotTopPanel(contentManager, _game.DeviceScreen.CreateAspectSpecificName("sceneTopBar{0}.object")));
        }

        public Task<JackpotInfoPopup> JackpotInfoScreen()
        {
            var contentManager = _resourceManager.GetContentManager(RemoteFetureTypes.jackpot);
            return contentManager == null ? null : Get(() => new JackpotInfoPopup(contentManager));
        }

        public Task<CompensationMinigameScreen> CompensationMinigameScreen()
        {
            var contentManager = _resourceManager.GetContentManager(RemoteFetureTypes.jackpot);
            return contentManager == null ? null : Get(() => new CompensationMinigameScreen(contentManager, _game));
        }

        public Task<JackpotMinigameScreen> JackpotMinigameScreen()
        {
            var contentManager = _resourceManager.GetContentManager(RemoteFetureTypes.jackpot);
            return contentManager == null ? null : Get(() => new JackpotMinigameScreen(contentManager));
        }

        /// <summary>
        /// The DOS screen and its two popups load without the global overlay.
        /// </summary>
        public Task<DosScreen> DOSScreen()
        {
            return Get(() =>new DosScreen(_resourceManager.CommonContentManager), false);
        }

        public Task<DosTryAgainPopup> DosTryAgainPopup()
        {
            return Get(() => new DosTryAgainPopup(_resourceManager.GetPopupContentManager()), false);
        }

        public Task<DosTransactionPopup> DosTransactionPopup()
        {
            return Get(() => new DosTransactionPopup(_resourceManager.GetPopupContentManager()), false);
        }

        /// <summary>
        /// Runs PreInitDailyBonus on a thread-pool task, then returns the cached field. Repeated
        /// calls return the same instance until ReleaseDailyBonusScreen disposes it; after that,
        /// the next call builds a new one.
        /// </summary>
        public virtual async Task<DailyBonusScreen> DailyBonus()
        {
            await Task.Run(()=>PreInitDailyBonus());
            return _dailyBonus;
        }

        /// <summary>
        /// Unlike the daily bonus, nothing is cached here: every call builds and loads a new super
        /// bonus screen on a thread-pool task, with the time written to the trace log.
        /// </summary>
        public async Task<ISuperBonusScreen> SuperBonus()
        {
            return await Task.Run(() =>
            {
                using (StopwatchHelper.Profile("SuperBonus preinit", m => Log.Trace(m)))
                {
                    ISuperBonusScreen newScreen = new SuperBonusScreen(_resourceManager.CommonContentManager, _socialService.IsSharingEnabled());
                    newScreen.Load();
                    return newScreen;
                }
            });
        }

        /// <summary>
        /// Built and loaded on the calling thread, without an overlay, and timed into the trace
        /// log.
        /// </summary>
        public virtual TopPanel TopPanel()
        {
            using (StopwatchHelper.Profile("TopPanel init", m => Log.Trace(m)))
            {
                // The panel scene depends on the DepositBox feature: enabled gives
                // "Panels/DepositTop", disabled gives "Panels/Top"; the scene file name is then
                // made aspect specific.
                var panel = new TopPanel(_featuresChecker.IsEnabled(FeatureType.DepositBox) ? "Panels/DepositTop" : "Panels/Top", 
                    _navigationStackService, _resourceManager.CommonContentManager, _featuresChecker, _game.DeviceScreen.CreateAspectSpecificName("scene{0}.object"));
                panel.Load();
                return panel;
            }
            
        }

        public virtual IBottomPanel BottomPanel()
        {
            // A new bottom panel is created and loaded synchronously on every call; the coins
            // animator is passed in.
            var panel = new BottomPanelV2(_resourceManager.CommonContentManager, _game.DeviceScreen.CreateAspectSpecificName("scene{0}.object"), _coinsAnimator);
            panel.Load();
            return panel;
        }

        /// <summary>
        /// Builds and loads one lobby screen if none is waiting. The lobby needs the icon factory,
        /// so this also creates the icon factory through GetGameIconFactory if it does not exist
        /// yet.
        /// </summary>
        public virtual void PreLoadLobbyScreen()
        {
            if (_preloadedLobbyScreen == null)
            {
                _preloadedLobbyScreen = new LobbyScreen(_pluginsManager, _machineManager, _resourceManager.GetLobbyContentManager(), GetGameIconFactory(),
                    _featuresChecker, _game.ComponentManager, _game, _deviceInfo);
                _preloadedLobbyScreen.Load();
            }
        }

        /// <summary>
        /// Hands out the preloaded lobby. If PreLoadLobbyScreen already ran, the waiting screen is
        /// returned at once; otherwise it is built and loaded on this thread first. Either way the
        /// field is null afterwards, so the next call builds another lobby.
        /// </summary>
        public virtual ILobbyScreen LobbyScreen()
        {
            PreLoadLobbyScreen();
            var lobby = _preloadedLobbyScreen;
            _preloadedLobbyScreen = null;
            return lobby;
        }

        public Task<FriendsPopup> FriendsPopup()
        {
            return Get(() => new FriendsPopup(_resourceManager.GetFriendsContentManager()));
        }

        public Task<TotalRewardPopup> TotalRewardPopup()
        {
            return Get(() => new TotalRewardPopup(_resourceManager.GetPopupContentManager()));
        }

        public Task<TrsNewUserWelcomePopup> TrsNewUserWelcomePopup()
        {
            return Get(() => new TrsNewUserWelcomePopup(_resourceManager.GetPopupContentManager()));
        }

        public Task<TrsFirstSessionWelcomePopup> TotalRewardForExistingUserWelcomePopup()
        {
            // The method name and the popup class name differ; the screen returned is
            // TrsFirstSessionWelcomePopup.
            return Get(() => new TrsFirstSessionWelcomePopup(_resourceManager.GetPopupContentManager()));
        }

        public Task<TrsSecondSessionWelcomePopup> TotalRewardForNewUserSecondSessionWelcomePopup()
        {
            return Get(() => new TrsSecondSessionWelcomePopup(_resourceManager.GetPopupContentManager()));
        }

        public Task<TrsNewUserWithBonusWelcomePopup> TotalRewardForNewUserWelcomeWithBonusPopup()
        {
            return Get(() => new TrsNewUserWithBonusWelcomePopup(_resourceManager.GetPopupContentManager()));
        }

        public Task<GoldenRoomUnlockedPopup> GoldenRoomUnlockedPopup()
        {
            return Get(() => new GoldenRoomUnlockedPopup(_resourceManager.GetPopupContentManager()));
        }

        public Task<ServicePopup> ServicePopup()
        {
            return Get(() => new ServicePopup(_resourceManager.GetPopupContentManager()));
        }

        public Task<ContestEnterPopup> ContestEnterPopup(bool hideLine3)
        {
            // hideLine3 is forwarded unchanged to the popup's constructor.
            return Get(() => new ContestEnterPopup(_resourceManager.GetPopupContentManager(), hideLine3));
        }

        public Task<ContestEnterForSaUserPopup> ContestEnterForSaUserPopup()
        {
            return Get(() => new ContestEnterForSaUserPopup(_resourceManager.GetPopupContentManager()));
        }

        public Task<ContestFinishedPopup> ContestFinishedPopup()
        {
            return Get(() => new ContestFinishedPopup(_resourceManager.GetPopupContentManager()));
        }

        public Task<ContestFinishedWinPopup> ContestFinishedWinPopup()
        {
            return Get(() => new ContestFinishedWinPopup(_resourceManager.GetPopupContentManager()));
        }

        public Task<GiftSocialPopup> GiftBeSocialPopup()
        {
            return Get(() => new GiftSocialPopup(_resourceManager.GetPopupContentManager()));
        }

        public Task<DepositBoxScreen> DepositBoxScreen()
        {
            // Returns null instead of a task when no deposit box content manager exists; the video
            // screen below follows the same rule.
            var contentManager = _resourceManager.GetContentManager(RemoteFetureTypes.deposit_box);
            return contentManager == null ? null : Get(() => new DepositBoxScreen(contentManager));
        }

        public Task<DepositBoxVideoScreen> DepositBoxVideoScreen()
        {
            var contentManager = _resourceManager.GetContentManager(RemoteFetureTypes.deposit_box);
            return contentManager == null ? null : Get(() => new DepositBoxVideoScreen(contentManager));
        }

        /// <summary>
        /// Public entry point for the generic dialogs above; each call returns a new, loaded
        /// GenericPopup with the overlay shown during loading.
        /// </summary>
        public async Task<GenericPopup> GetGenericPopup()
        {
            return await Get(() => new GenericPopup(_resourceManager.GetPopupContentManager()));
        }

        /// <summary>
        /// T is created by reflection in CommonSimplePopup, then loaded through Get like the other
        /// popups, with the overlay shown.
        /// </summary>
        public async Task<T> GetSimplePopup<T>() where T : UniversalSimplePopup
        {
            return await Get(() => CommonSimplePopup<T>());
        }

        /// <summary>
        /// Disposes and clears the cached daily bonus screen; with nothing cached it does nothing.
        /// After this, DailyBonus or PreInitDailyBonus build a fresh screen.
        /// </summary>
        public void ReleaseDailyBonusScreen()
        {
            if (_dailyBonus != null)
            {
                _dailyBonus.Dispose();
                _dailyBonus = null;
            }
        }

        /// <summary>
        /// Loads with LoadAsync instead of going through Get, and the global overlay stays up until
        /// that load finishes, because the return happens inside the using block.
        /// </summary>
        public async Task<FacebookRewardPopup> FacebookRewardPopup()
        {
            using (Static.OverlayManager.ShowGlobalOverlay())
            {
                var popup = new FacebookRewardPopup(_resourceManager.CommonContentManager, _coinsAnimator, _gameSession);
                await popup.LoadAsync();

                return popup;
            }
        }

        /// <summary>
        /// Built and loaded synchronously on the calling thread, with no overlay and no background
        /// task.
        /// </summary>
        public ServerSelectorPopup ServerSelectorPopup()
        {
            var newScreen = new ServerSelectorPopup(_resourceManager.GetPopupContentManager());
            newScreen.Load();
            return newScreen;
        }

        public ContestPanel ContestPanel(IContestPanelEventHandler eventHandler)
        {
            // Each call creates a new contests content manager for the panel; Load is not called
            // here.
            return new ContestPanel(_resourceManager.CreateContestsContentManager(), eventHandler, _featuresChecker, _deviceInfo);
        }

        public async Task<MaintenanceModePopup> MaintenanceModePopup()
        {
            return await Get(() => new MaintenanceModePopup(_resourceManager.GetPopupContentManager()));
        }


        /// <summary>
        /// Logs the request, then builds the screen through GetPopup. When isNeedShowOverlay is
        /// true, the global overlay is shown under the same message and is released only after the
        /// awaited load finishes or throws.
        /// </summary>
        private async Task<T> Get<T>(Func<T> screenFactory, bool isNeedShowOverlay = true) where T : Screen
        {
            // The message with the screen type name serves both as the debug log line and as the
            // overlay's label.
            var mess = string.Format("ScreenFactory.Get<{0}>", typeof(T).Name);
            Log.Debug(mess);
            if (isNeedShowOverlay)
            {
                using (Static.OverlayManager.ShowGlobalOverlay(mess))
                {
                    return await GetPopup(screenFactory);
                }
            }

            // Path for callers that passed false: the same build and load, with no overlay.
            return await GetPopup(screenFactory);
        }

        /// <summary>
        /// Runs the factory delegate and the screen's Load together on a thread-pool task, so the
        /// caller's thread is not blocked while content loads. An exception from either step
        /// reaches the caller through the await, and the completion log line is then not written.
        /// </summary>
        private async Task<T> GetPopup<T>(Func<T> screenFactory) where T: Screen
        {
            var screen = await Task.Run(() =>
            {
                var newScreen = screenFactory();
                newScreen.Load();
                return newScreen;
            });
            Log.Debug(string.Format("ScreenFactory.Get<{0}> Completed", typeof(T).Name));
            return screen;
        }

        /// <summary>
        /// Lazily creates the shared icon factory and registers it with the event aggregator on
        /// first use only; later calls return the same instance.
        /// </summary>
        public virtual IGameIconFactory GetGameIconFactory()
        {
            if (_gameIconFactory == null)
            {
                _gameIconFactory = new GameIconFactory(_resourceManager.GetLobbyContentManager(), _machineManager, _pluginsManager, Static.SoundManager,
                    _featuresChecker, _game);
                _eventAggregator.AddListener(_gameIconFactory);
            }
            return _gameIconFactory;
        }

        /// <summary>
        /// Replaces the icon factory only if one already exists; otherwise it does nothing and the
        /// next GetGameIconFactory call creates one. Screens that already hold the old instance
        /// keep it.
        /// </summary>
        public void UpdateGameIconFactory()
        {
            if (_gameIconFactory != null)
            {
                // The old factory is removed as a listener before the new one is added, so only
                // one icon factory stays registered with the event aggregator.
                _eventAggregator.RemoveListener(_gameIconFactory);
                _gameIconFactory = new GameIconFactory(_resourceManager.GetLobbyContentManager(), _machineManager, _pluginsManager, Static.SoundManager, _featuresChecker, _game);
                _eventAggregator.AddListener(_gameIconFactory);
            }
        }

        /// <summary>
        /// Built and loaded synchronously on the calling thread from the common content manager,
        /// with no overlay.
        /// </summary>
        public LoginScreen LoginScreen()
        {
            var newScreen = new LoginScreen(_resourceManager.CommonContentManager);
            newScreen.Load();
            return newScreen;
        }

        public void Dispose()
        {
        }

        private IHierarchicContentManager CreateContentManager(string featureName)
        {
            var packageData = _downloadAssetsController.GetLocalPackageData(featureName);
            var localZip = Evtero.Storage.ZipFile.CreateZipFile(_specialAssetsManager.Storage.OpenRead(packageData.FileName), packageData.FileName);
            if (localZip == null)
                return null;
            return new HierarchicContentManager(_game, new Evtero.Storage.ZipFileStorage(localZip, "Common/")) { Tag = "Common/"}; 
        }

        /// <summary>
        /// Calls T's constructor by reflection with the popup content manager as its only argument,
        /// so every T used here needs a public constructor taking that content manager.
        /// </summary>
        private T CommonSimplePopup<T>() where T : UniversalSimplePopup
        {
            return Activator.CreateInstance(typeof(T), _resourceManager.GetPopupContentManager()) as T;
        }

        /// <summary>
        /// One static logger shared by all instances, named after this class.
        /// </summary>
        private static readonly Logger Log = LogManager.Default.GetLogger(typeof(ScreenFactory).Name);
    }
}
