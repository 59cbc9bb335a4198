/*
 * Drives the lobby through OnLoad, OnRun, OnUnload and Dispose. OnLoad builds the lobby screen
 * and, through the stage factory, the panel, bonus and contests controllers, then hooks the
 * screen's click events. OnRun opens the start room, starts the top panel widgets and the
 * marketing area without awaiting them, and queues the start-up popups. Every queued step passes
 * through AddAction, which runs it in BlockingActionQueue and swallows cancellation; bottom panel
 * clicks queue their sub-stages the same way. The stage also serves the in-app message handler,
 * the CollectMGAPEvent listener and the ILobbyStage calls that reload games, in-apps and bonuses.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BrivaRix.Common.Managers;
using BrivaRix.Common.Managers.AccountRestoration;
using BrivaRix.Common.Managers.Gifts;
using BrivaRix.Common.Managers.InApp;
using BrivaRix.Common.Managers.Jackpot;
using BrivaRix.Common.Managers.Plugins;
using BrivaRix.Common.Managers.Rooms;
using BrivaRix.Common.Managers.SocialSharing;
using BrivaRix.Common.Managers.TotalRewardSocial;
using BrivaRix.Common.Screens;
using BrivaRix.Common.Screens.Lobby;
using BrivaRix.Common.Stages.BuyMachine;
using BrivaRix.Common.Stages.Lobby.DailyBonus;
using BrivaRix.Common.Stages.Lobby.Gift;
using BrivaRix.Common.Stages.Lobby.SuperBonus;
using BrivaRix.Common.Stages.MysteryGift;
using BrivaRix.Common.Stages.Plugin;
using Evtero;
using Slots.Common;
using Slots.Common.Analytics.EventStreaming;
using Slots.Common.Authentication.Flow;
using Slots.Common.Cache;
using Slots.Common.DeviceInfo;
using Slots.Common.Helpers;
using Slots.Common.Lobby;
using Slots.Common.Lobby.Model;
using Slots.Common.Lobby.Model.Games;
using Slots.Common.Lobby.Model.Gifts;
using Slots.Common.Lobby.Model.InApp;
using Slots.Common.Machines;
using Slots.Common.Navigation;

namespace BrivaRix.Common.Stages.Lobby
{
    /// <summary>
    /// The lobby: rooms of machine icons with the top and bottom panels. Its start-up popups run
    /// one by one through BlockingActionQueue; a tap on an icon completes the stage with a start
    /// slot or start plugin result.
    /// </summary>
    public partial class LobbyStage : GameStageBase<LobbyStageParams>, ILobbyStage, IListener<CollectMGAPEvent>
    {
        private readonly IComponentManager _componentManager;
        private readonly NavigationStackService _navigationStackService;
        private readonly GameSession _gameSession;
        private readonly IRoomsManager _roomsManager;
        private readonly InAppManager _inAppManager;
        private readonly AccountRestorationManager _accountRestorationManager;
        private readonly JackpotController _jackpotController;
        private readonly Bonuses.SuperBonus _superBonus;
        private readonly ITrsController _trsController;
        private readonly IGoldenRoomManager _goldenRoomManager;
        private readonly SpecialAssetsSwitcher _specialAssetsSwitcher;
        private readonly CacheManager _httpStorage;
        private readonly IGiftManager _giftManager;
        private readonly ApplicationEventsAggregator _applicationEventsAggregator;
        private readonly LobbyService _lobbyService;
        /// <summary>
        /// Storage key for the one-time keep-favorite-games flag; it is not combined with any user
        /// id.
        /// </summary>
        private const string KeepFavoriteGamesShownKey = "KeepFavoriteGamesPopupShown";

        private readonly Bonuses.IBonus _dosBonus;
        private readonly Bonuses.MgapBonus _mgap;
        private readonly SocialNetworkRewardController _socialNetworkRewardController;
        private readonly FeaturesChecker.IFeaturesChecker _featuresChecker;
        private readonly IKeyValueStorage _storage;
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Null until ShowMarketingArea builds one; ReloadInApps disposes and replaces it, and
        /// Dispose releases the last one.
        /// </summary>
        private InApp.MarketingArea _marketingArea;
        private readonly InApp.InAppMessageHandler _inAppMessageHandler;
        private readonly Payment.IPaymentFacade _paymentFacade;
        private readonly PersonalOffersService _personalOffersService;
        private readonly UserSettings _userSettings;
        /// <summary>
        /// Created in OnLoad and disposed in OnUnload, so the mystery gift check queued by OnRun
        /// relies on OnLoad having run.
        /// </summary>
        private MysteryGiftCallWrapper _mysteryGiftCallWrapper;

        private ILobbyScreen _lobbyScreen;
        private ILobbyTopPanelController _topPanelController;
        private Panels.IBottomPanelController _bottomPanelController;
        private IBottomPanel _bottomPanel;
        private LobbyBonusController _lobbyBonusController;
        private ILobbyContestsController _lobbyContestsController;
        /// <summary>
        /// Only SetIsBackToLobby sets it, and nothing in this class clears it; it changes
        /// InitDepositBox's first argument and whether Resume reloads the bonus.
        /// </summary>
        private bool _isBackToLobby;

        public LobbyStage(
            IStageFactory stageFactory,
            IScreenFactory screenFactory,
            AuthenticationFlowFacade authenticationFlowFacade,
            ISocialSharingService socialSharingService,
            IPluginsManager pluginsManager,
            IPluginFactory pluginsFactory,
            IMachineManager machineManager,
            IApplicationMarketplace applicationMarketplace,
            RequestFacade requestFacade,
            IMachineUnlockManager machineUnlockedManager,
            IComponentManager componentManager,
            NavigationStackService navigationStackService,
            GameSession gameSession,
            IRoomsManager roomsManager,
            InAppManager inAppManager,
            AccountRestorationManager accountRestorationManager,
            JackpotController jackpotController,
            Bonuses.SuperBonus superBonus,
            ITrsController trsController,
            IGoldenRoomManager goldenRoomManager,
            SpecialAssetsSwitcher specialAssetsSwitcher,
            CacheManager httpStorage,
            InApp.InAppMessageHandler inAppMessageHandler,
            IGiftManager giftManager,
            ApplicationEventsAggregator applicationEventsAggregator,
            LobbyService lobbyService,
            Bonuses.IBonus dosBonus,
            Bonuses.MgapBonus mgap,
            SocialNetworkRewardController socialNetworkRewardController,
            FeaturesChecker.IFeaturesChecker featuresChecker,
            IKeyValueStorage storage,
            IEventAggregator eventAggregator,
            Payment.IPaymentFacade paymentFacade,
            PersonalOffersService personalOffersService,
            UserSettings userSettings)
            : base(stageFactory, screenFactory, authenticationFlowFacade, socialSharingService, pluginsManager, pluginsFactory,
                machineManager, applicationMarketplace, requestFacade, machineUnlockedManager)
        {
            _componentManager = componentManager;
            _navigationStackService = navigationStackService;
            _gameSession = gameSession;
            _roomsManager = roomsManager;
            _inAppManager = inAppManager;
            _accountRestorationManager = accountRestorationManager;
            _jackpotController = jackpotController;
            _superBonus = superBonus;
            _trsController = trsController;
            _goldenRoomManager = goldenRoomManager;
            _specialAssetsSwitcher = specialAssetsSwitcher;
            _httpStorage = httpStorage;
            _inAppMessageHandler = inAppMessageHandler;
            _giftManager = giftManager;
            _applicationEventsAggregator = applicationEventsAggregator;
            _lobbyService = lobbyService;
            _dosBonus = dosBonus;
            _mgap = mgap;
            _socialNetworkRewardController = socialNetworkRewardController;
            _featuresChecker = featuresChecker;
            _storage = storage;
            _eventAggregator = eventAggregator;
            _paymentFacade = paymentFacade;
            _personalOffersService = personalOffersService;
            _userSettings = userSettings;
            // The in-app handler's actions are wired once, here in the constructor. Both payment
            // page events land in OpenPaymentPage, and OpenInApp ignores its funnel id and just
            // reloads the in-app messages.
            _inAppMessageHandler.GetEmailPermission += UpdateEmailPermission;
            _inAppMessageHandler.GiveCoupon += CollectCoupon;
            _inAppMessageHandler.OpenPaymentPage += OpenPaymentPage;
            _inAppMessageHandler.OpenMcaPaymentPage += OpenPaymentPage;
            _inAppMessageHandler.OpenInApp += tranFunnelId => ReloadInApps();
        }

        /// <summary>
        /// Screen and LobbyScreen return the same lobby screen, which is null until OnLoad.
        /// </summary>
        public override IViewContext Screen
        {
            get { return _lobbyScreen; }
        }

        /// <summary>
        /// A relogin started from this stage comes back to the lobby.
        /// </summary>
        public override ReloginTarget ReloginTarget
        {
            get { return ReloginTarget.Lobby; }
        }

        internal ILobbyScreen LobbyScreen
        {
            get { return _lobbyScreen; }
        }

        protected override void OnLoad()
        {
            Log.Debug("Loading LobbyStage...");

            _lobbyScreen = _screenFactory.LobbyScreen();
            _lobbyScreen.RoomsManager = _roomsManager;
            _lobbyScreen.JackpotIconsStickerController = new JackpotIconsStickerController(_jackpotController, _screenFactory.GetGameIconFactory(), _eventAggregator);
            // The formation name of the marketing message is passed when there is one, otherwise
            // an empty name. The screen starts in FreeSpin mode only when the parameters ask for
            // the free spin chooser.
            _lobbyScreen.Init(_inAppManager.MarketingArea != null ? _inAppManager.MarketingArea.Formation.ToString() : "",
                Parameters.OpenFreeSpinChooser ? LobbyMode.FreeSpin : LobbyMode.Default);
            // The screen joins the component manager and the navigation stack here; OnUnload
            // removes it from both.
            _componentManager.Add(_lobbyScreen.SceneObject);
            _navigationStackService.RegisterView(_lobbyScreen);

            _topPanelController = StageFactory.LobbyTopPanelController(this);
            // The top panel controller has to exist before ShowTrButton can subscribe it to total
            // reward status updates.
            _topPanelController.ShowTrButton();
            var bottomPanel = _screenFactory.BottomPanel();
            _bottomPanel = bottomPanel;
            // The bottom panel instance is shared: the bottom panel controller, the bonus
            // controller and ProcessDailyBonus all work on it.
            _bottomPanelController = StageFactory.BottomPanelController(this, bottomPanel);
            // The stage's CancellationToken is passed so the bonus controller's work stops with
            // the stage.
            _lobbyBonusController = StageFactory.LobbyBonusController(bottomPanel, _lobbyScreen, CancellationToken);
            _lobbyContestsController = StageFactory.LobbyContestsController(_lobbyScreen);

            _lobbyScreen.GameClicked += LobbyScreenOnGameClicked;
            _lobbyScreen.GoldenRoomClicked += LobbyScreenOnGoldenRoomClicked;
            _lobbyScreen.ExtraRoomClicked += LobbyScreenOnExtraRoomClicked;
            _goldenRoomManager.HandleLobbyOpen();
            _lobbyScreen.JackpotIconsStickerController.UpdateStikers();
            // Declining the gift leaves the player in the lobby, where a game stage would return.
            _mysteryGiftCallWrapper = new MysteryGiftCallWrapper(_componentManager, _gameSession, _screenFactory, StageFactory, this, () => { }, _featuresChecker, CancellationToken);
            // Listening starts last; OnUnload stops it first, so no CollectMGAPEvent queues new
            // work while the stage is torn down.
            _eventAggregator.AddListener(this);
        }

        protected override void OnUnload()
        {
            Log.Debug("Unloading LobbyStage...");
            _eventAggregator.RemoveListener(this);
            _mysteryGiftCallWrapper.Dispose();
            _lobbyScreen.GameClicked -= LobbyScreenOnGameClicked;
            _lobbyScreen.GoldenRoomClicked -= LobbyScreenOnGoldenRoomClicked;
            _lobbyScreen.ExtraRoomClicked -= LobbyScreenOnExtraRoomClicked;

            // Both panel controllers are unloaded before the screen leaves the component manager.
            // The bottom one removes its own scene object there. The bonus and contests
            // controllers are released only in Dispose.
            _topPanelController.Unload();
            _bottomPanelController.Unload();
            _componentManager.Remove(_lobbyScreen.SceneObject);
            _navigationStackService.UnregisterView(_lobbyScreen);
            base.OnUnload();
        }

        protected override void Dispose(bool disposing)
        {
            // Controllers and the marketing area are released only on an explicit dispose; the
            // bottom panel controller's Dispose finds it already unloaded and does nothing more.
            if (disposing)
            {
                _topPanelController.DisposeIfNotNull();
                _bottomPanelController.DisposeIfNotNull();
                _lobbyBonusController.DisposeIfNotNull();
                _lobbyContestsController.DisposeIfNotNull();
                _marketingArea.DisposeIfNotNull();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Queues the start-up popups in their order of priority and opens the room the lobby was
        /// asked for.
        /// </summary>
        protected override void OnRun()
        {
            // These four calls are not awaited, so the hourly bonus, the start room, the top panel
            // widgets and the marketing area load alongside the queued popups.
            _lobbyBonusController.SetHourlyBonusAsync();
            OpenStartRoom();
            InitTopPanelWidgets();
            ShowMarketingArea();
            if (Parameters.Scroll == LobbyScrollLocation.Contests)
            {
                _lobbyScreen.ScrollToContests(false);
            }

            // Each step is a separate queue command tagged with its command type and a High,
            // Normal or Low priority.
            AddAction(RestorePurchases, BlockingActionCommandType.LobbyStage_OnRun_PaymentService, BlockingActionPriorityType.High);
            AddAction(ProcessDailyBonus, BlockingActionCommandType.LobbyStage_OnRun_DailyBonus, BlockingActionPriorityType.High);
            AddAction(RecoverSuperBonus, BlockingActionCommandType.LobbyStage_OnRun_SuperBonus, BlockingActionPriorityType.High);
            AddAction(RecoverDos, BlockingActionCommandType.LobbyStage_OnRun_DosRecovery, BlockingActionPriorityType.High);
            AddAction(CollectSocialNetworkReward, BlockingActionCommandType.LobbyStage_OnRun_SocialNetworkReward, BlockingActionPriorityType.Normal);
            AddAction(CollectMgap, BlockingActionCommandType.LobbyStage_OnRun_MGAP, BlockingActionPriorityType.Normal);
            AddAction(ShowInApps, BlockingActionCommandType.LobbyStage_OnRun_InApp, BlockingActionPriorityType.Normal);
            AddAction(_personalOffersService.Reload, BlockingActionCommandType.LobbyStage_OnRun_InitializePersonalOffers, BlockingActionPriorityType.Normal);
            // CheckLevel runs synchronously first, then the mystery gift check's task becomes the
            // queued step.
            AddAction(() => { _mysteryGiftCallWrapper.CheckLevel(); return _mysteryGiftCallWrapper.CheckForRunMysteryGift(); },
                BlockingActionCommandType.LobbyStage_OnRun_CheckForRunMysteryGift, BlockingActionPriorityType.Normal);
            AddAction(ShowPurchaseRestoredPopup, BlockingActionCommandType.LobbyStage_OnRun_ShowPurchaseRestoredPopup, BlockingActionPriorityType.Low);
            // ShowWelcomeContestsPopup is called without being awaited, and Task.FromResult lets
            // it fit the Func<Task> shape.
            AddAction(() => { _lobbyContestsController.ShowWelcomeContestsPopup(); return Task.FromResult(true); },
                BlockingActionCommandType.LobbyStage_OnRun_ShowWelcomeContestsPopup, BlockingActionPriorityType.Low);
            AddAction(ShowWelcomeFlow, BlockingActionCommandType.LobbyStage_OnRun_WelcomeFlow, BlockingActionPriorityType.Low);
            AddAction(() => _applicationEventsAggregator.RaiseEvent(ApplicationEventType.LobbyLoadedAndReady),
                BlockingActionCommandType.LobbyStage_OnRun_ApplicationEventsAggregator, BlockingActionPriorityType.Low);
        }

        /// <summary>
        /// Wraps a step so that a cancelled stage ends it quietly instead of faulting the queue
        /// command. The stage's IsCompleted goes along as a check the queue is given with each
        /// command. All start-up and click actions of this stage go through here, except
        /// PlaySuperBonusClick, which needs its own completion result.
        /// </summary>
        private void AddAction(Func<Task> action, BlockingActionCommandType commandType, BlockingActionPriorityType priority)
        {
            BlockingActionQueue.Instance.AddAction(new BlockingActionCommand(async () =>
            {
                try
                {
                    await action();
                }
                catch (OperationCanceledException)
                {
                }
            }, commandType, () => IsCompleted, priority));
        }

        private async void OpenStartRoom()
        {
            try
            {
                // Room information is refreshed before a room name is looked up.
                await _roomsManager.UpdateRoomsInfo(Screen);
                // A positive RoomId takes precedence over RoomName. With RoomId 0 the RoomName
                // parameter is used, and a result of Lobby leaves the player in the lobby.
                var roomName = Parameters.RoomId > 0 ? _roomsManager.GetRoomNameByRoomId(Parameters.RoomId) : Parameters.RoomName;
                if (roomName != RoomName.Lobby)
                {
                    await OpenRoom(roomName);
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// The deposit box and the jackpot bar of the shared top panel; no machine is open, so the
        /// jackpot bar left from a game is hidden.
        /// </summary>
        private async void InitTopPanelWidgets()
        {
            try
            {
                // The first argument is true on the first entry and false once SetIsBackToLobby
                // has been called.
                await _topPanelController.InitDepositBox(!_isBackToLobby, isLobbyStage: true);
                _topPanelController.InitJackpotPanel(0);
            }
            catch (OperationCanceledException)
            {
            }
        }

        private async Task OpenRoom(RoomName roomName)
        {
            // The screen enters the room and the back button appears only when the rooms manager
            // reports that the room opened.
            if (await _roomsManager.OpenRoom(roomName, Screen))
            {
                _lobbyScreen.EnterToRoom(roomName);
                _topPanelController.ShowBackButton();
            }
        }

        /// <summary>
        /// The in-app message marked for the marketing area is shown inside the lobby; a tap on it
        /// is handled like a tap on an in-app popup. Before the lobby screen is loaded (OnRun shows it then),
        /// nothing is shown.
        /// </summary>
        private async void ShowMarketingArea()
        {
            var message = _inAppManager.MarketingArea;
            // Also returns when no marketing message is scheduled or the screen has no holder for
            // it.
            if (message == null || _lobbyScreen == null || _lobbyScreen.MarketingAreaHolder == null)
            {
                return;
            }

            try
            {
                // The field is set before LoadAsync, so a failed load still leaves an instance for
                // Dispose or ReloadInApps to release.
                _marketingArea = new InApp.MarketingArea(message, _httpStorage, _lobbyService.GetPaymentPageAsync(), _trsController, _lobbyService);
                _marketingArea.InitScene(_lobbyScreen.MarketingAreaHolder);
                // The click passes a null second argument to the handler, the same call ShowInApps
                // makes for a tapped popup.
                _marketingArea.OnClicked += () => _inAppMessageHandler.HandleMessage(message, null);
                await _marketingArea.LoadAsync();
            }
            catch (Evtero.Content.ResourceException ex)
            {
                Log.Warn("Marketing area was not shown", ex);
            }
            catch (Core.AppException ex)
            {
                Log.Warn("Marketing area was not shown", ex);
            }
        }

        #region Start-up popups

        /// <summary>
        /// Shows the daily bonus wheel when the next daily bonus is due, flies the win into the
        /// balance as the hourly bonus's is, and shares it when the player asked for it.
        /// </summary>
        public async Task ProcessDailyBonus()
        {
            // User info and daily bonus come from the stage parameters when present, otherwise
            // from the session. A positive timeTillNextDailyBonus means it is not due yet; for
            // example, 3600 returns at once, while 0 shows the wheel.
            var userInfo = Parameters.UserInfo != null ? Parameters.UserInfo.userInfo : _gameSession.UserInfo;
            var dailyBonus = Parameters.DailyBonus ?? _gameSession.DailyBonusInfo;
            if (userInfo == null || dailyBonus == null || userInfo.timeTillNextDailyBonus > 0)
            {
                return;
            }

            var result = await ShowSubStage<DailyBonusStageParams, DailyBonusSubStageResult>(StageFactory.DailyBonusSubStage(),
                new DailyBonusStageParams(dailyBonus, userInfo));
            if (result != null && result.Success)
            {
                // The bonus amount is cast to int for the collecting animation.
                _bottomPanel.StartBonusCollecting((int)result.BonusAmount, _gameSession);
            }
            // When sharing ends in a relogin to the social network, the rest is skipped and
            // ReloadBonus is not called.
            if (result != null && result.Success && result.ShareInSocialNetwork
                && await TryShare(new DailyBonusSharing(result.BonusAmount)) == BonusSharingResult.ReloginedToSocialNetwork)
            {
                return;
            }
            _lobbyBonusController.ReloadBonus();
        }

        private async Task RecoverSuperBonus()
        {
            // The recovery check is awaited, then the same PlaySuperBonus path that a button tap
            // uses is run.
            if (await _superBonus.IsNeedRecovery)
            {
                await PlaySuperBonus();
            }
        }

        /// <summary>
        /// A DOS purchase the pre-lobby found interrupted is offered again.
        /// </summary>
        private async Task RecoverDos()
        {
            if (Parameters.DosRecoveryAvailable)
            {
                // Collection goes through the bonus's TryCollect with this stage and its token;
                // its result is not used here.
                await _dosBonus.TryCollect<DosStageResult>(this, CancellationToken);
            }
        }

        /// <summary>
        /// Purchases kept from an interrupted payment are validated again; the payment service
        /// reports each one restored.
        /// </summary>
        private async Task RestorePurchases()
        {
            var userDbId = _gameSession.SessionInfo.userDbId;
            // The restore check and the restore are keyed by the current user's database id.
            if (_paymentFacade.IsNeedRestore(userDbId))
            {
                await _paymentFacade.Restore(userDbId);
            }
        }

        /// <summary>
        /// A purchase restored while another user played is announced when its own user is back.
        /// </summary>
        private async Task ShowPurchaseRestoredPopup()
        {
            var userDbIds = _userSettings.ShowPurchaseRestoreUserDbIds;
            // The popup appears only if the current user's id is in the stored list.
            if (!userDbIds.Contains(_gameSession.SessionInfo.userDbId))
            {
                return;
            }

            var popup = await _screenFactory.PurchaseRestoredPopup().WithCancellation(CancellationToken);
            await Screen.ShowModal<bool>(popup);
            // The id is removed and the list written back only after the modal closes. A
            // cancellation before then keeps the id, so the popup comes back on a later entry.
            userDbIds.Remove(_gameSession.SessionInfo.userDbId);
            _userSettings.ShowPurchaseRestoreUserDbIds = userDbIds;
        }

        private async Task CollectMgap()
        {
            // Availability is checked when the queued step runs, not when the event arrived.
            if (await _mgap.IsBonusAvailable)
            {
                await _mgap.TryCollect<StageResultWithException>(this, CancellationToken);
            }
        }

        public void Handle(CollectMGAPEvent message)
        {
            // Each CollectMGAPEvent queues another collection at Normal priority, through the same
            // CollectMgap as the start-up step.
            AddAction(CollectMgap, BlockingActionCommandType.LobbyStage_CollectMGAPEvent, BlockingActionPriorityType.Normal);
        }

        /// <summary>
        /// The bonuses the pre-lobby loaded, with the reward for connecting the social network.
        /// </summary>
        private async Task CollectSocialNetworkReward()
        {
            await _socialNetworkRewardController.CollectRewardsWithPopup(Parameters.UserBonuses, Screen, CancellationToken);
        }

        /// <summary>
        /// Each scheduled in-app message image in turn; a tap on the image hands the message to
        /// the handler.
        /// </summary>
        private async Task ShowInApps()
        {
            var messages = Parameters.InAppMessages;
            // No scheduled messages means no popups.
            if (messages == null)
            {
                return;
            }

            // SITE_BUILDER messages are left out of the popups.
            foreach (var message in messages.Where(m => m.Type != MessageItem.MessageType.SITE_BUILDER))
            {
                // Cancellation between messages throws here, and AddAction's wrapper swallows it,
                // ending the run.
                CancellationToken.ThrowIfCancellationRequested();
                // The using block disposes each popup after its turn, also when an exception
                // leaves the loop.
                using (var popup = new InApp.InAppMessagePopup(message, _httpStorage))
                {
                    // A message whose image fails to load is skipped and never reported as shown.
                    if (!await popup.LoadAsync(CancellationToken))
                    {
                        continue;
                    }

                    _inAppManager.HandleInAppShow(message);
                    // The popup's Close flag completes the modal. True means the image was tapped,
                    // which hands the message to the handler.
                    var closed = new TaskCompletionSource<bool>();
                    popup.Close += flag => closed.TrySetResult(flag);
                    if (await Screen.ShowModal(popup, closed.Task))
                    {
                        _inAppMessageHandler.HandleMessage(message, null);
                    }
                }
            }
        }

        /// <summary>
        /// The loyalty welcome popup and the account restoration reminder, after the other
        /// start-up popups.
        /// </summary>
        private async Task ShowWelcomeFlow()
        {
            // The loyalty welcome popup is awaited before the account restoration reminder.
            await _trsController.RequestWelcomePopup();
            await _accountRestorationManager.TryDisplayReminder();
        }

        #endregion

        #region Lobby and bottom panel clicks

        private async void LobbyScreenOnGameClicked(int gameSubTypeId, GameIconLocation location)
        {
            try
            {
                var gameInfo = _pluginsManager.GetGameInfo(gameSubTypeId);
                // An unknown game or one marked upcomming ignores the tap.
                if (gameInfo == null || gameInfo.upcomming)
                {
                    return;
                }

                // A locked machine goes on only if it can be unlocked for money and the purchase
                // sub-stage succeeds.
                if (_pluginsManager.IsLocked(gameInfo))
                {
                    if (!gameInfo.readyForUnlockByMoney || !await BuyMachine(gameSubTypeId))
                    {
                        return;
                    }
                }

                // A null eligibility ends the tap without starting the game.
                var eligibility = await _jackpotController.TryToShowEligibility(gameSubTypeId, _gameSession.CurrentLevel);
                if (eligibility == null)
                {
                    return;
                }
                // The eligibility bet is used, or 0 when it has none.
                await RunGameAsync(gameInfo, eligibility.Bet ?? 0L);
            }
            catch (OperationCanceledException)
            {
            }
        }

        private async Task<bool> BuyMachine(int gameSubTypeId)
        {
            var result = await ShowSubStage<StageParamsBase, BuyMachineSubStageResult>(
                StageFactory.BuyMachineSubStage(gameSubTypeId, null), StageParamsBase.Empty);
            // A null sub-stage result counts as no purchase.
            return result != null && result.Succeed;
        }

        private async void LobbyScreenOnGoldenRoomClicked()
        {
            try
            {
                // A locked golden room shows the level it needs instead of opening.
                if (_goldenRoomManager.GoldenRoomUnlocked)
                {
                    await OpenRoom(RoomName.GoldenRoom);
                }
                else
                {
                    _lobbyScreen.DisplayLevelLimitationForGoldenRoom(_pluginsManager.GetGoldenRoomLevel());
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        private async void LobbyScreenOnExtraRoomClicked()
        {
            try
            {
                // The first room name that is none of Lobby, Games or GoldenRoom is opened; a
                // Lobby result opens nothing.
                var extraRoom = _roomsManager.GetRoomNames().FirstOrDefault(r => r != RoomName.Lobby && r != RoomName.Games && r != RoomName.GoldenRoom);
                if (extraRoom != RoomName.Lobby)
                {
                    await OpenRoom(extraRoom);
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        internal void BottomPanelOnGiftsClick()
        {
            AddAction(async () =>
            {
                var result = await ShowSubStage<StageParamsBase, GiftStageResult>(StageFactory.GiftSubStage(), StageParamsBase.Empty);
                // The gift counter is refreshed after the gift sub-stage whatever its result.
                _bottomPanelController.UpdateGiftCounter();
                if (result != null && result.OpenFreeSpinChooser)
                {
                    _lobbyScreen.GoToFreeSpinsState();
                }
            }, BlockingActionCommandType.LobbyStage_BottomPanelOnGiftsClick, BlockingActionPriorityType.Normal);
        }

        internal void OpenFriendsClick()
        {
            // The friends sub-stage's result is ignored.
            AddAction(() => ShowSubStage<StageParamsBase, StageResultWithException>(StageFactory.FriendsSubStage(), StageParamsBase.Empty),
                BlockingActionCommandType.LobbyStage_OpenFriendsClick, BlockingActionPriorityType.Normal);
        }

        internal Task PlaySuperBonusClick()
        {
            // The returned task is completed from two places and TrySetResult keeps the first.
            // When the action body finishes it gives true. When the queue reports a status through
            // Result first, it gives true only for CompletedStatus.Success.
            var tcs = new TaskCompletionSource<bool>();
            BlockingActionQueue.Instance.AddAction(new BlockingActionCommand(async () =>
            {
                try
                {
                    await PlaySuperBonus();
                }
                catch (OperationCanceledException)
                {
                }
                tcs.TrySetResult(true);
            }, BlockingActionCommandType.LobbyStage_PlaySuperBonus, () => IsCompleted, BlockingActionPriorityType.Normal)
            {
                Result = status => tcs.TrySetResult(status == CompletedStatus.Success)
            });
            return tcs.Task;
        }

        private async Task PlaySuperBonus()
        {
            // The collect result decides on sharing; as in ProcessDailyBonus, a relogin through
            // sharing skips ReloadBonus.
            var result = await _superBonus.TryCollect<SuperBonusSubStageResult>(this, CancellationToken);
            if (result != null && result.Success && result.ShareInSocialNetwork
                && await TryShare(new SuperBonusSharing(result.BonusAmount)) == BonusSharingResult.ReloginedToSocialNetwork)
            {
                return;
            }
            _lobbyBonusController.ReloadBonus();
        }

        #endregion

        #region ILobbyStage

        public override void Update(GameTime time)
        {
            // The base updates first, then the screen, the top panel and the bottom panel, each
            // with the same GameTime.
            base.Update(time);
            _lobbyScreen.Update(time);
            _topPanelController.Update(time);
            _bottomPanelController.Update(time);
        }

        public void SetIsBackToLobby()
        {
            _isBackToLobby = true;
        }

        public void ReloadGames()
        {
            // The screen is reset and the start room is opened again from the same stage
            // parameters.
            _lobbyScreen.Reset();
            OpenStartRoom();
        }

        public async void ReloadInApps()
        {
            try
            {
                var messages = await _inAppManager.GetInAppsAsync();
                // Only when the in-app manager reports a changed marketing message is the old area
                // disposed and cleared and a new one shown from the manager's MarketingArea.
                if (_inAppManager.UpdateMarketingArea(messages))
                {
                    _marketingArea.DisposeIfNotNull();
                    _marketingArea = null;
                    ShowMarketingArea();
                }
            }
            catch (Core.AppException ex)
            {
                Log.Warn("In-app messages were not reloaded", ex);
            }
        }

        public void RunMachineManager()
        {
            _machineManager.Run();
        }

        public void RunSpecialAssetsManager()
        {
            _specialAssetsSwitcher.TryToSwitchAssets();
        }

        public async Task ShowTrsPopups()
        {
            await _trsController.ShowDelayedPopup();
        }

        public void UpdateEmailPermission(string obj)
        {
            Log.Info("Email permission: " + obj);
        }

        /// <summary>
        /// The coupon an in-app message gives is collected as a gift; a lost session, maintenance or
        /// no connection get the lobby's usual recovery.
        /// </summary>
        public async void CollectCoupon(string couponToken)
        {
            // SafeCall runs the collect with the lobby screen; on success only the result type is
            // logged, and on failure nothing more happens here.
            var result = await _requestFacade.SafeCall(() => _giftManager.CollectGiftAsync(new Coupon { couponToken = couponToken }), Screen);
            if (result.Success)
            {
                Log.Info("In-app coupon collected: " + result.Result.ResultType);
            }
        }

        public void OpenPaymentPage(ulong? tranFunnelId)
        {
            // The funnel id is forwarded unchanged to the top panel's BuyCoins.
            _topPanelController.BuyCoins(tranFunnelId);
        }

        public override void Resume()
        {
            base.Resume();
            // The bonus is reloaded on resume only after SetIsBackToLobby has been called.
            if (_isBackToLobby)
            {
                _lobbyBonusController.ReloadBonus();
            }
        }

        /// <summary>
        /// With machine management on, the player is told once that unplayed machines may be
        /// removed; INFO opens the explanation.
        /// </summary>
        public async void ShowKeepFavoriteGamesPopup()
        {
            if (!_featuresChecker.IsEnabled(FeaturesChecker.FeatureType.MachineManagement) || _storage.Get(KeepFavoriteGamesShownKey, false))
            {
                return;
            }
            // The flag is stored before the popup loads, so a cancelled or failed popup is not
            // offered again.
            _storage.Put(KeepFavoriteGamesShownKey, true);

            try
            {
                var popup = await _screenFactory.KeepFavoriteGamesPopup().WithCancellation(CancellationToken);
                // INFO is the true result of the modal and opens the machine management
                // explanation.
                if (await Screen.ShowModal(popup))
                {
                    var info = await _screenFactory.MachineManagementInfoPopup().WithCancellation(CancellationToken);
                    await Screen.ShowModal(info);
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        #endregion
    }
}
