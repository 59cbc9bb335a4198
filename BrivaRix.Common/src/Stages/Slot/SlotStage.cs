/*
 * Runs one slot game as a plugin stage. OnLoad wires the navigation, contest, sharing and
 * request-facade events. OnRun then creates the slot through the factory and shows its preloader
 * while InitializeAsync runs on a worker thread. Once that finishes, it swaps the preloader for
 * the slot scene with the contest panel attached. The stage also serves aggregator messages for
 * bonuses, sharing, rate-us, levels, double XP and DOS; an OnBonus message replaces the slot scene
 * with a mini-game scene, held in _bonusGame until its close request restores the slot. Back
 * navigation, API errors, canceled retries and failed loads leave through FinishStage, and
 * OnUnload and Dispose reverse what loading set up.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Evtero;
using Evtero.Content;
using Evtero.Scene;
using Slots.Common;
using System.Threading.Tasks;
using Autofac;
using BrivaRix.Common.Managers.Contests;
using BrivaRix.Common.Managers.Jackpot;
using BrivaRix.Common.Managers.Rooms;
using BrivaRix.Common.Managers.Plugins;
using BrivaRix.Common.Screens.Popups;
using BrivaRix.Common.Stages.Plugin;
using BrivaRix.Common.Stages.Panels;
using BrivaRix.Common.Stages.Slot.SlotListeners;
using BrivaRix.Common.Bonuses;
using BrivaRix.Common.Screens;
using BrivaRix.Common.Screens.Slot;
using BrivaRix.Common.Managers;
using BrivaRix.Common.Managers.Payments;
using BrivaRix.Common.Managers.SocialSharing;
using BrivaRix.Common.Managers.TotalRewardSocial;
using Plugin;
using Plugin.Common;
using Plugin.Common.Minigame;
using Plugin.Common.Slot;
using Plugin.Common.Slot.Events;
using static Plugin.Common.Slot.Events.SlotEvents;
using static Plugin.Common.Slot.Events.ReelsEvents;
using static Plugin.Common.Slot.Events.ExtraWinEvents;
using ReelsEngine;
using ReelsEngine.BaseGame;
using Slots.Common.Lobby.Model.Games;
using Slots.Common.Analytics;
using Slots.Common.Events;
using Slots.Common.Helpers;
using Slots.Common.Machines;
using Slots.Common.Navigation;
using Slots.Common.Plugin.Model;
using Slots.Common.Analytics.EventStreaming;
using Slots.Common.Analytics.EventStreaming.Enums;
using static Plugin.Common.Slot.Events.TopPanelEvents;

namespace BrivaRix.Common.Stages.Slot
{
    /// <summary>
    /// Each IListener&lt;T&gt; here is served by a Handle overload below. The stage adds itself to
    /// the event aggregator in OnLoad and again in Subscribe, and removes itself in UnSubscribe,
    /// OnUnload and Dispose.
    /// </summary>
    public class SlotStage : BasePluginStage<SlotStageParams>, 
        IListener<ShowNormalEvent>, IListener<OnBonus>, 
        IListener<SocialSharingMessage>, IListener<RateUs>, 
        IListener<LevelReward>, IListener<FreeDoubleXP>,
        IListener<InternalAnimation>, IListener<CollectMGAPEvent>, 
        IListener<TopPanelVisible>, IListener<Stop>, 
        IListener<ShowGlobalOverlayEvent>, IListener<Accelerate>, 
        IListener<StartDOSEvent>
    {
        /// <summary>
        /// Top panel used while a slot runs. It puts the panel into its plugin state, sends back
        /// clicks to the owning stage and turns coin clicks into the OnCheat event. Attach must be
        /// called before a back click or relogin arrives, because both dereference _slotStage.
        /// </summary>
        public class TopPanelController : TopPanelControllerBase
        {
            /// <summary>
            /// Owning stage, set by Attach and cleared in Unload; the back and relogin handlers
            /// read it.
            /// </summary>
            protected SlotStage _slotStage;

            /// <summary>
            /// Raised on coin clicks through SafeInvoke; Unload drops every subscriber by setting
            /// it to null.
            /// </summary>
            public event Action OnCheat;

            /// <summary>
            /// Scene object of the panel's screen; the stage raises it to the top of the component
            /// stack through a callback handed to the slot listener builder.
            /// </summary>
            public SceneObject TopPanelSceneObject
            {
                get { return _topPanel.Screen.SceneObject; }
            }

            protected override ApplicationState ApplicationState
            {
                get { return ApplicationState.Common; }
            }

            public TopPanelController(
                TrsController totalRewardController,
                FeaturesChecker.IFeaturesChecker featuresChecker,
                TopPanel topPanel,
                GameSession gameSession,
                Slots.Common.DeviceInfo.UserSettings userSettings,
                ScreenFactory screenFactory,
                Slots.Common.DeviceInfo.IDeviceInfo deviceInfo,
                IApplicationMarketplace applicationMarketplace,
                IComponentManager componentManager,
                EventAggregator eventAggregator,
                Slots.Common.Lobby.LobbyService lobbyService,
                RequestFacade requestFacade,
                PaymentPagesManager paymentPagesManager,
                CoinsAnimator coinsAnimator,
                ApplicationEventsAggregator applicationEventsAggregator,
                Slots.Common.Lobby.PersonalOffersService personalOffersService,
                StageFactory stageFactory,
                CompatibilityManager compatibilityManager,
                Managers.DepositBox.DepositBoxController depositBoxController,
                TooltipController tooltipController,
                Payment.IPaymentFacade paymentFacade,
                IEventStreamWritersFactory esWritersFactory,
                JackpotTopPanelController jackpotTopPanelController,
                FullScreenController fullscreenController
                )
                : base(totalRewardController, featuresChecker, topPanel, gameSession, userSettings,
                screenFactory, deviceInfo, applicationMarketplace, componentManager, eventAggregator,
                lobbyService, requestFacade, paymentPagesManager, coinsAnimator, applicationEventsAggregator,
                personalOffersService, stageFactory, compatibilityManager, depositBoxController, tooltipController,
                paymentFacade, esWritersFactory, jackpotTopPanelController, fullscreenController)
            {
            }

            /// <summary>
            /// Base Init runs first; then the panel is marked visible, switched to the plugin
            /// state, and its back and coin clicks are hooked. Unload removes the same two
            /// handlers.
            /// </summary>
            protected override void Init()
            {
                base.Init();

                IsPanelVisible = true;
                _topPanel.SwitchToState(Screens.TopPanel.State.Plugin);
                _topPanel.BackClick += OnBackClick;
                _topPanel.CoinsClick += TopPanelOnCoinsClick;
            }

            /// <summary>
            /// Base unload runs first; the null check guards the unhooking when no panel was ever
            /// set.
            /// </summary>
            public override void Unload()
            {
                base.Unload();

                if (_topPanel != null)
                {
                    _topPanel.BackClick -= OnBackClick;
                    _topPanel.CoinsClick -= TopPanelOnCoinsClick;
                }

                OnCheat = null;
                _slotStage = null;
            }

            /// <summary>
            /// Deactivates the slot scene before finishing, so the slot stops being active while
            /// the stage completes with its lobby result.
            /// </summary>
            protected void OnBackClick()
            {
                _slotStage._currentSlot.Active = false;
                _slotStage.FinishStage();
            }

            private void TopPanelOnCoinsClick()
            {
                OnCheat.SafeInvoke();
            }

            /// <summary>
            /// Resolves to the attached slot stage, which is null before Attach and after Unload.
            /// </summary>
            protected override StageBase Stage
            {
                get { return _slotStage; }
            }

            public void Attach(SlotStage stage)
            {
                _slotStage = stage;
            }

            /// <summary>
            /// Only forwards to the base purchase handling.
            /// </summary>
            protected override async Task BoughtCoins(long amount, bool goldenRoomRequested)
            {
                await base.BoughtCoins(amount, goldenRoomRequested);
            }

            /// <summary>
            /// Dispatches settings-popup results. The social-network connect result relogs in
            /// social mode. Logout first asks through a modal, relogs standalone only when the user
            /// confirms, and ignores cancellation of that popup. AccountRestore relogs standalone
            /// with the lobby as the target. Any other value does nothing. As an async void method,
            /// it hands no task back to its caller.
            /// </summary>
            protected override async void OnRelogin(SettingsPopupResultType logout)
            {
                switch (logout)
                {
                    case SettingsPopupResultType.ConnectToFacebook:
                        await _slotStage.ReloginInSocialNetworkMode();
                        break;
                    case SettingsPopupResultType.Logout:
                        try
                        {
                            var popup = await _screenFactory.LogoutPopup();
                            var logoutPopupResult = await _slotStage.Screen.ShowModal<LogoutPopupResult>(popup);
                            if (logoutPopupResult == LogoutPopupResult.Logout)
                                await _slotStage.ReloginInStandaloneMode();
                        }
                        catch (OperationCanceledException) { }
                        break;
                    case SettingsPopupResultType.AccountRestore:
                        await _slotStage.ReloginInStandaloneMode(BrivaRix.Common.Stages.Lobby.ReloginTarget.Lobby);
                        break;
                }
            }
        }

        /// <summary>
        /// True while a mini-game implementing IBonusGamePlugin is held, from LaunchBonus until
        /// DestroyBonus clears the field.
        /// </summary>
        public bool IsBonusGame
        {
            get { return _bonusGame != null; }
        }

        /// <summary>
        /// Listeners built by AddListeners. Each is also registered on the event aggregator, and
        /// each is told of the unload, disposed and removed in OnUnload.
        /// </summary>
        private List<AbstractSlotListener> _listeners = new List<AbstractSlotListener>();
        /// <summary>
        /// Slot game created in OnRun and null before that; UnSubscribe, OnUnload and FinishStage
        /// check it for null.
        /// </summary>
        private GraphicsSlotGame<BaseReelsGame> _currentSlot;
        /// <summary>
        /// Non-null only while the slot initializes; IsLoadingInProgress reads it so MGAP collect
        /// messages are ignored during loading.
        /// </summary>
        private Preloader _preloader;
        private MgapBonus _mgap;
        private IBonus _dosBonus;

        /// <summary>
        /// Back action registered in the finally block of OnRun, whatever the outcome. It sends
        /// back to the bonus game when one is open, and otherwise finishes the stage.
        /// </summary>
        private BackSupportAction _finishStageBack;
        private SlotListenerProvider _slotListenerProvider;

        /// <summary>
        /// Open bonus mini-game. It receives back navigation, and its share and close events are
        /// hooked while it is set.
        /// </summary>
        private IBonusGamePlugin _bonusGame;
        /// <summary>
        /// Feature flags built in OnRun; they are handed both to the slot and to each bonus
        /// mini-game created later.
        /// </summary>
        private Slots.Common.Plugin.PluginFeatures _features;

        private Slots.Common.Authentication.SocialNetwork.ISocialService _socialService;
        private readonly Slots.Common.DeviceInfo.IKeyValueStorage _storage;

        private IHierarchicContentManager _commonContentManager;

        public GameSubType CurrentGame
        {
            get { return Parameters.GameInfo; }
        }

        public override BrivaRix.Common.Stages.Lobby.ReloginTarget ReloginTarget
        {
            get { return BrivaRix.Common.Stages.Lobby.ReloginTarget.Slot; }
        }

        /// <summary>
        /// Casts the base plugin factory with as, so this is null if the base holds a factory of
        /// another type.
        /// </summary>
        private SlotGameFactory SlotGameFactory
        {
            get { return _pluginsFactory as SlotGameFactory; }
        }

        private SlotScreen SlotScreen
        {
            get { return _screen as SlotScreen; }
        }

        public override IViewContext Screen
        {
            get { return _screen; }
        }

        private TopPanelController TopPanelControllerInstance
        {
            get { return _topPanelController as TopPanelController; }
        }

        private bool IsLoadingInProgress
        {
            get { return _preloader != null; }
        }

        private readonly IRoomsManager _roomManager;

        /// <summary>
        /// Hands a new SlotScreen to the base, then sets the lobby coordinate system on the slot
        /// factory before any slot exists.
        /// </summary>
        public SlotStage(
            TrsController totalRewardController,
            GoldenRoomManager goldenRoomManager,
            SocialNetworkRewardController socialNetworkRewardController,
            StageFactory stageFactory,
            IStageManager stageManager,
            IComponentManager componentManager,
            ScreenFactory screenFactory,
            Slots.Common.Authentication.Flow.AuthenticationFlowFacade authenticationFlowFacade,
            SocialSharingService socialSharingService,
            PluginsManager pluginsManager,
            SlotGameFactory slotGameFactory,
            IMachineManager machineManager,
            IApplicationMarketplace applicationMarketplace,
            Slots.Common.DeviceInfo.UserSettings userSettings,
            Slots.Common.Navigation.NavigationStackService navigationStackService,
            Slots.Common.IEventAggregator eventAggregator,
            GameSession gameSession,
            Slots.Common.Lobby.LobbyService lobbyService,
            RequestFacade requestFacade,
            ApplicationEventsAggregator applicationEventsAggregator,
            IHierarchicContentManager commonContentManager,
            FeaturesChecker.FeaturesChecker featuresChecker,
            Slots.Common.Lobby.BonusService bonusService,
            MgapBonus mgap,
            IBonus dosBonus,
            Slots.Common.Authentication.SocialNetwork.ISocialService socialService,
            MachineUnlockManager machineUnlockManager,
            Slots.Common.DeviceInfo.IKeyValueStorage storage,
            JackpotMiniGameController jackpotMiniGameController
            )
            : base(totalRewardController,
            gameSession, componentManager, socialNetworkRewardController,
            eventAggregator, stageManager, commonContentManager, navigationStackService,
            lobbyService, featuresChecker, applicationEventsAggregator, stageFactory,
            screenFactory, authenticationFlowFacade, socialSharingService,
            pluginsManager, slotGameFactory, machineManager, applicationMarketplace,
            userSettings, requestFacade, new SlotScreen(componentManager), bonusService,
            goldenRoomManager, machineUnlockManager, socialService
            )
        {
            SetLobbyCoordinateSystem();

            // Created once so that OnUnload can unregister the same instance that OnRun
            // registered.
            _finishStageBack = new BackSupportAction(OnNavigateBack);

            _slotListenerProvider = new SlotListenerProvider(_eventAggregator);
            _commonContentManager = commonContentManager;
            _dosBonus = dosBonus;
            _mgap = mgap;

            _socialService = socialService;
            _storage = storage;
        }

        /// <summary>
        /// Registers the screen for navigation, creates the top panel controller and the contest
        /// controller for this game, and hooks their events; OnUnload removes every subscription
        /// made here.
        /// </summary>
        protected override void OnLoad()
        {
            _navigationStackService.RegisterView(_screen);
            _topPanelController = StageFactory.SlotTopPanelController(this);

            // Plugin request API exceptions and canceled retries both end the stage through
            // FinishStage.
            _pluginRequestFacade.ApiException += OnApiException;
            _pluginRequestFacade.RetryingCanceled += OnRetryingCanceled;

            _socialSharingService.ShareSucceeded += SocialSharingServiceOnShareSucceeded;

            // OnRun reads this controller's panel width to set the slot coordinate system, so the
            // controller must exist before OnRun.
            _contestController = StageFactory.PluginContestController(Parameters.GameInfo, _screen);
            _contestController.PlayNewContest += ContestControllerOnPlayNewContest;
            _contestController.ShareWin += ContestControllerOnShareWin;
            _contestController.Login += ContestControllerOnLogin;
            _contestController.PlayGame += ContestControllerOnPlayGame;

            _eventAggregator.AddListener(this);
        }

        private Task InitDepositBox()
        {
            return _topPanelController.InitDepositBox(false, false);
        }

        private void InitJackpotPanel()
        {
            _topPanelController.InitJackpotPanel(Parameters.GameInfo.gameSubTypeId);
        }

        /// <summary>
        /// Loads and shows the slot. A locked game completes at once with a back-to-lobby result.
        /// Otherwise the deposit box and jackpot panel are set up, and the slot is created and
        /// configured. Its preloader is shown while it initializes, and is then swapped for the
        /// slot scene. Cancellation deinitializes the slot and finishes the stage, or reloads the
        /// game on ReconnectInAppException. Any other failure is logged and reported to analytics,
        /// and also finishes the stage.
        /// </summary>
        protected override async void OnRun()
        {
            if (_pluginsManager.IsLocked(Parameters.GameInfo.gameSubTypeId))
            {
                CompleteStage(new BackToLobbyPluginStageResult());
                return;
            }

            global::Plugin.Common.NameConventions.NameConvention.Update(Parameters.GameInfo.gameSubTypeId);
            _eventAggregator.SendMessageAsync<InboxRefreshEvent>();

            // Local token, canceled only by the back action bs while loading; the stage's own
            // CancellationToken is checked separately after initialization.
            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
            var bs = new BackSupportAction(cancellationTokenSource.Cancel);
            try
            {
                await InitDepositBox();
                InitJackpotPanel();
                _currentSlot = (GraphicsSlotGame<BaseReelsGame>)SlotGameFactory.CreateSlotGame(Parameters.GameInfo, _pluginRequestFacade, _commonContentManager);

                // Flags are read once here, so the values the slot and later bonus games receive
                // are those from this moment.
                var features = new Slots.Common.Plugin.PluginFeatures
                {
                    IsAutoSpinEnabled = _featuresChecker.IsEnabled(BrivaRix.Common.FeaturesChecker.FeatureType.AutoSpin),
                    IsFiveOfKindEnabled = _featuresChecker.IsEnabled(BrivaRix.Common.FeaturesChecker.FeatureType.FiveOfKind),
                    IsMegaWinEnabled = _featuresChecker.IsEnabled(BrivaRix.Common.FeaturesChecker.FeatureType.MegaWin),
                    IsBigWinEnabled = _featuresChecker.IsEnabled(BrivaRix.Common.FeaturesChecker.FeatureType.BigWin),
                    IsPayToReplayBonusEnabled = _featuresChecker.IsEnabled(BrivaRix.Common.FeaturesChecker.FeatureType.PayToReplayBonusGame),
                    IsNewRateUsTriggersEnabled = _featuresChecker.IsEnabled(BrivaRix.Common.FeaturesChecker.FeatureType.NewRateUsTriggers)
                };
                _currentSlot.SetParametrs(features, _socialService, _storage);
                _features = features;

                // Because this runs before InitializeAsync, slot events raised while it runs
                // already reach the handlers.
                Subscribe();
                // The panel stays hidden during loading and is shown again once the slot scene and
                // contest panel are in place.
                _topPanelController.IsPanelVisible = false;
                _componentManager.Add(_screen.SceneObject);

                SetLobbyCoordinateSystem();
                // From here until the preloader is cleared below, IsLoadingInProgress is true and
                // CollectMGAPEvent messages are dropped.
                _preloader = _currentSlot.GetPreloader();

                _screen.SceneObject.AddChild(_preloader);

                // Narrows the slot's coordinate system by the contest panel width. For example,
                // with a lobby Right of 1024, a Bottom of 768 and a panel 200 wide, the factory
                // receives 200, 0, 824 and 768.
                SetSlotCoordinateSystem(_contestController.ContestPanelSceneObject.Model.Size.Width);

                // Back pressed during loading cancels the local token; the finally block swaps
                // this action for _finishStageBack.
                SlotScreen.RegisterNavigationBack(bs);
                // The slot invokes this delegate to build the slot listeners; AddListeners needs
                // _currentSlot, which is set above.
                _currentSlot.RegisterListeners = this.AddListeners;

                // The locker wraps the slot scene; LaunchBonus and the bonus-close paths replace
                // it with one for whichever scene is on screen.
                SlotScreen.SceneObjectLocker = new SceneObjectLocker(_currentSlot);
                // Initialization runs on a worker thread with the local token, so back during
                // loading can cancel it.
                await Task.Run(() => _currentSlot.InitializeAsync(cancellationTokenSource.Token));

                // The initial total bet from the stage parameters is applied only outside
                // free-spin mode.
                if (!_currentSlot.IsFreeSpinMode())
                {
                    new JackpotBetController(_currentSlot.GameFeatureManager, _eventAggregator).TryToSetTotalBet(Parameters.InitialTotalBet);
                }

                // Restores the lobby coordinate system, so the narrowed slot system is in effect
                // only while the slot initializes.
                SetLobbyCoordinateSystem();

                // Removing the preloader and nulling the field ends IsLoadingInProgress.
                _screen.SceneObject.RemoveChild(_preloader, ComponentRemoveMode.Deactivate);
                _preloader = null;

                // Throws if the stage itself was canceled during initialization, before the slot
                // is attached; the catch block then deinitializes the slot and finishes or
                // reloads.
                CancellationToken.ThrowIfCancellationRequested();
                _screen.SceneObject.AddChild(_currentSlot);

                // On iPad the contest panel draws at order 3 and the free-spin indicator keeps a
                // zero offset. Elsewhere the panel draws at order 1 and the indicator shifts right
                // by half the panel width, for example 100 units for a panel 200 wide.
                var freeSpinIndicatorOffset = Vector2D.Zero;
                if (Static.DeviceScreen.IsIPad)
                {
                    _contestController.ContestPanelSceneObject.DrawOrder = 3;
                }
                else
                {
                    _contestController.ContestPanelSceneObject.DrawOrder = 1;
                    freeSpinIndicatorOffset = new Vector2D(_contestController.ContestPanelSceneObject.Model.Size.Width * .5f, 0f);
                }
                // The contest panel becomes a child of the slot scene, and its width is also
                // handed to the slot.
                _currentSlot.AddChild(_contestController.ContestPanelSceneObject);
                _currentSlot.ContestPanelWidth = _contestController.ContestPanelSceneObject.Model.Size.Width;

                // The contest panel joins the back chain; OnUnload unregisters it.
                SlotScreen.RegisterNavigationBack(_contestController.ContestPanel);

                _currentSlot.FixFreeSpinIndicatorPosition(freeSpinIndicatorOffset);

                _contestController.Run();

                // Sharings and social rewards are started without being awaited, so loading
                // continues while they run.
                _socialSharingService.SendSharingsAsync(Screen);
                _socialNetworkRewardController.CollectRewardsWithPopup(GameSession.UserBonusInfo, Screen, CancellationToken);
                Analytics.Instance.ScreenShown(_pluginsFactory.GetSlotName(CurrentGame.gameSubTypeId));

                _topPanelController.IsPanelVisible = true;

                await CheckForRunMysteryGift();

                // Pending bonus info is cleared only after the social reward collection has been
                // started with it.
                GameSession.UserBonusInfo = null;

                ClearResources();

                // MGAP collection is queued on the shared blocking action queue with normal
                // priority and the unique flag, not run directly. When the command runs, it checks
                // availability before collecting through this stage. isCompleted hands the queue
                // the stage's completion state.
                BrivaRix.Common.Stages.Lobby.BlockingActionQueue.Instance.AddAction(new BrivaRix.Common.Stages.Lobby.BlockingActionCommand(
                    actionToExecute: async () =>
                    {
                        if (await _mgap.IsBonusAvailable)
                            await _mgap.TryCollect<StageResultWithException>(this);
                    },
                    commandType: BrivaRix.Common.Stages.Lobby.BlockingActionCommandType.SlotStage_OnRun_MGAP,
                    isCompleted: () => IsCompleted,
                    priority: BrivaRix.Common.Stages.Lobby.BlockingActionPriorityType.Normal,
                    isUnique: true));
            }
            catch (OperationCanceledException e)
            {
                // The slot may still be null if cancellation came before it was created; errors
                // from Deinitialize are logged so the stage still finishes.
                try
                {
                    if (_currentSlot != null)
                        _currentSlot.Deinitialize();
                }
                catch (Exception ex) { Log.Error("Something went wrong during plugin destroy", ex); }

                // A reconnect cancellation reloads the whole game instead of returning to the
                // lobby.
                if (!(e is ReconnectInAppException))
                    FinishStage();
                else
                    _stageManager.ReloadGame();
            }
            catch (Exception e)
            {
                // Any other load failure is logged, the slot is deinitialized with its own errors
                // logged, and the stage returns to the lobby before the failure is reported to
                // analytics.
                Log.Error("Something went wrong during plugin load", e);
                try
                {
                    _currentSlot.Deinitialize();
                }
                catch (Exception ex) { Log.Error("Something went wrong during plugin destroy", ex); }

                FinishStage();
                Analytics.Instance.SlotLoadingFailed();
            }
            finally
            {
                // This runs in every outcome, so after OnRun the registered back action is
                // _finishStageBack rather than the load-cancel action.
                SlotScreen.UnRegisterNavigationBack(bs);
                SlotScreen.RegisterNavigationBack(_finishStageBack);
            }
        }

        /// <summary>
        /// Tears down what OnLoad and OnRun set up. The bonus game is destroyed first, and the slot
        /// and preloader are deactivated. Back actions and the view are unregistered, and events
        /// and listeners are unhooked. Listener disposal and the top panel unload are then
        /// marshalled onto the game context.
        /// </summary>
        protected override void OnUnload()
        {
            base.OnUnload();
            DestroyBonus();

            if (_currentSlot != null)
                _currentSlot.Active = false;

            if (_preloader != null)
                _preloader.Active = false;

            SlotScreen.UnRegisterNavigationBack(_finishStageBack);
            SlotScreen.UnRegisterNavigationBack(_contestController.ContestPanel);
            _navigationStackService.UnregisterView(_screen);

            _pluginRequestFacade.ApiException -= OnApiException;
            _pluginRequestFacade.RetryingCanceled -= OnRetryingCanceled;

            _socialSharingService.ShareSucceeded -= SocialSharingServiceOnShareSucceeded;

            _contestController.PlayNewContest -= ContestControllerOnPlayNewContest;
            _contestController.ShareWin -= ContestControllerOnShareWin;
            _contestController.Login -= ContestControllerOnLogin;
            _contestController.PlayGame -= ContestControllerOnPlayGame;
            UnSubscribe();
            _eventAggregator.RemoveListener(this);

            ContextMarshaller.Marshal(Static.Game, () =>
            {
                // Each listener is told the slot will unload before it is disposed and removed
                // from the aggregator; the list is emptied afterwards.
                foreach (AbstractSlotListener listener in _listeners)
                {
                    listener.SlotWillBeUnload();
                    listener.Dispose();
                    _eventAggregator.RemoveListener(listener);
                }
                _listeners.Clear();

                _topPanelController.IsPanelVisible = false;
                _topPanelController.Unload();
            });
        }

        /// <summary>
        /// Only a disposing call releases managed parts: the screen is removed from the component
        /// manager and disposed, then the request facade, top panel, contest controller and slot
        /// are disposed when present.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                if (_screen != null)
                {
                    _componentManager.Remove(_screen.SceneObject, ComponentRemoveMode.Deactivate);
                    _screen.Dispose();
                }

                _eventAggregator.RemoveListener(this);
                _pluginRequestFacade.DisposeIfNotNull();
                _topPanelController.DisposeIfNotNull();
                _contestController.DisposeIfNotNull();
                _currentSlot.DisposeIfNotNull();
            }
        }


        /// <summary>
        /// Builds the slot listeners through the provider from the stage's services, the slot, and
        /// the game's id and name. It also passes a callback that raises the top panel to the top
        /// of the component stack. The builder is disposed once its listeners are copied into
        /// _listeners and registered with the aggregator.
        /// </summary>
        private void AddListeners()
        {
            using (var slotListenerBuilder = _slotListenerProvider.GetBuilder(_applicationEventsAggregator,
                 _topPanelController, _screenFactory as ScreenFactory, CancellationToken, Screen, _componentManager, _currentSlot, CurrentGame.gameSubTypeId, SlotGameFactory.GetSlotName(CurrentGame.gameSubTypeId),
                 () => { _componentManager.RaiseToTop(TopPanelControllerInstance.TopPanelSceneObject); }))
            {
                _slotListenerProvider.Construct(slotListenerBuilder);
                _listeners.AddRange(slotListenerBuilder.GetListeners());
                foreach (AbstractSlotListener listener in _listeners)
                {
                    _eventAggregator.AddListener(listener);
                }
            }
        }

        /// <summary>
        /// Hooks the slot's extra-win, spin, points, level and free-XP events; UnSubscribe removes
        /// the same five handlers.
        /// </summary>
        private void Subscribe()
        {
            _eventAggregator.AddListener(this);
            
            _currentSlot.ExtraWinGained += OnExtraWinGained;
            _currentSlot.Spin += OnSpinPressed;
            _currentSlot.PointsChanged += OnPointsChanged;
            _currentSlot.LevelChanged += OnLevelChanged;
            _currentSlot.FreeXpBigWinReceived += OnFreeXpBigWinReceived;
        }

        /// <summary>
        /// Removes the slot listeners and this stage from the aggregator but keeps _listeners
        /// filled; OnUnload disposes and clears them afterwards. The null check covers an unload
        /// before OnRun created the slot.
        /// </summary>
        private void UnSubscribe()
        {
            foreach (AbstractSlotListener listener in _listeners)
            {
                _eventAggregator.RemoveListener(listener);
            }
            _eventAggregator.RemoveListener(this);

            if (_currentSlot != null)
            {
                _currentSlot.ExtraWinGained -= OnExtraWinGained;
                _currentSlot.Spin -= OnSpinPressed;
                _currentSlot.PointsChanged -= OnPointsChanged;
                _currentSlot.LevelChanged -= OnLevelChanged;
                _currentSlot.FreeXpBigWinReceived -= OnFreeXpBigWinReceived;
            }
        }

        /// <summary>
        /// Ignored while the preloader is shown. Otherwise collection is queued as at the end of
        /// OnRun, under its own command type, and availability is checked again when the command
        /// runs.
        /// </summary>
        public async void Handle(CollectMGAPEvent message)
        {
            if (IsLoadingInProgress)
                return;

            BrivaRix.Common.Stages.Lobby.BlockingActionQueue.Instance.AddAction(new BrivaRix.Common.Stages.Lobby.BlockingActionCommand(
                actionToExecute: async () =>
                {
                    if (await _mgap.IsBonusAvailable)
                        await CollectMGAP();
                },
                commandType: BrivaRix.Common.Stages.Lobby.BlockingActionCommandType.SlotStage_CollectMGAPEvent,
                isCompleted: () => IsCompleted,
                priority: BrivaRix.Common.Stages.Lobby.BlockingActionPriorityType.Normal,
                isUnique: true));
        }

        /// <summary>
        /// Shows or hides the top panel as the message asks.
        /// </summary>
        public void Handle(TopPanelVisible message)
        {
            _topPanelController.IsPanelVisible = message.IsVisible;
        }

        public void Handle(ShowGlobalOverlayEvent message)
        {
            // Stores the overlay on the message so the sender holds the disposable overlay the
            // manager returned.
            message.Overlay = Static.OverlayManager.ShowGlobalOverlay();
        }

        // Поскольку мини игра может во время бонуса запрашивать userinfo, это в свою очередь
        // может привести к открытию окон с подарками пользователю. Чтобы не было коллизий,
        // сбор MGAP синхронизирован
        private async Task CollectMGAP()
        {
            // When a bonus game is open, it is sent back and the slot's resources, scene and
            // locker are restored before collecting. After collection, the slot is asked for a
            // bonus to restore; a returned start set goes through ProcessBonusGame again with a
            // fresh awaiter.
            bool isNeedToRestoreBonusGame = false;
            if (IsBonusGame)
            {
                isNeedToRestoreBonusGame = true;
                // Back navigation is how the bonus game is asked to leave here; the slot is then
                // re-attached in the same way as in BonusCloseRequest.
                _bonusGame.OnNavigateBack();
                _currentSlot.InitializeResourceComponents();
                _screen.SceneObject.AddChild(_currentSlot);
                SlotScreen.SceneObjectLocker = new SceneObjectLocker(_currentSlot);
            }

            await _mgap.TryCollect<StageResultWithException>(this);

            if (isNeedToRestoreBonusGame)
            {
                var startParams = await _currentSlot.TryRestoreBonusGame();
                if (startParams != null)
                    await ProcessBonusGame(startParams, new ReelsEngine.Awaiter<bool>());
            }
        }

        /// <summary>
        /// Creates the mini-game with the shared content manager, the contest panel, the feature
        /// flags and the stage's token, then loads it on a worker thread. The scene swap is sent
        /// synchronously to the game thread's synchronization context, while the rest of the setup,
        /// including Start, runs on the worker.
        /// </summary>
        private async Task LaunchBonus(ReelsEngine.Awaiter awaiter, IPlugin minigame, global::Plugin.MiniGame.StartParams startParams)
        {
            var ct = CancellationToken;
            // As the plugin stage starts a plugin: the bonus sends its start request and builds its scene.
            await minigame.CreateAsync(Static.Game, _commonContentManager, _contestController.ContestPanelSceneObject, _features, ct, _pluginRequestFacade, _socialService, _eventAggregator);
            await Task.Run(() =>
            {
                // The token is checked before loading and again after ClearResources, so a cancel
                // during the load stops before the scene swap.
                ct.ThrowIfCancellationRequested();
                minigame.Load(ct);

                // в Bonus игре могут быть ресурсы из Slot. Освобождаем все ненужное (PBY-12)
                ClearResources();

                ct.ThrowIfCancellationRequested();

                Static.Game.Platform.GameThreadEnvironment.SynchronizationContext.Send(s =>
                {
                    // A mini-game without its own loading scene has the screen cleared only now;
                    // one with a loading scene was cleared in ProcessBonusGame's start action.
                    if (minigame.LoadingScene == null)
                        ClearScreen();

                    // The bonus scene is attached only if the stage has not been canceled in the
                    // meantime.
                    if (!ct.IsCancellationRequested)
                        _screen.SceneObject.AddChild(minigame.Scene);
                }, _currentSlot);

                // ClearScreen hid the top panel; it is shown again over the bonus scene.
                _topPanelController.IsPanelVisible = true;

                SlotScreen.SceneObjectLocker = new SceneObjectLocker(minigame.Scene);

                // The round awaiter from ProcessBonusGame is released on each close request the
                // mini-game raises, whether or not it is a bonus-game plugin.
                minigame.CloseRequest += (sender, args) =>
                {
                    awaiter.Release();
                };

                // The bonus game is held until it closes, so back, sharing and unload reach it.
                _bonusGame = minigame as IBonusGamePlugin;
                // Plugins that are not IBonusGamePlugin leave _bonusGame null, so back navigation
                // finishes the stage and BonusCloseRequest never runs for them.
                if (_bonusGame != null)
                {
                    _bonusGame.CloseRequest += BonusCloseRequest;
                    _bonusGame.ShareBonusGame += OnShareBonusGame;
                }

                minigame.Start();
            });
        }

        private async void OnShareBonusGame(object sender, BonusGameShareEventArgs e)
        {
            // The handler unhooks itself before sharing, so only the first share request of a
            // bonus game is handled.
            _bonusGame.ShareBonusGame -= OnShareBonusGame;

            SharingBase sharingBase;
            // Shares of type Default use the standard bonus text. Any other type carries a custom
            // title, description and image.
            if (e.BonusShareType != BonusShareType.Default)
            {
                sharingBase = new CustomBonusGameSharing(this._pluginsFactory.GetSlotName(e.GameId), e.WinAmount, e.GameId,
                    e.PostTitle, e.Description, e.ImageName);
            }
            else
            {

                sharingBase = new BonusGameSharing(this._pluginsFactory.GetSlotName(e.GameId), e.WinAmount, e.GameId);
            }

            await TryShare(sharingBase);
        }

        /// <summary>
        /// On close, DestroyBonus tears down the bonus. The slot's resources, scene and scene
        /// locker are then restored, undoing ProcessBonusGame's DeinitializeResourceComponents and
        /// ClearScreen.
        /// </summary>
        private void BonusCloseRequest(object sender, CloseRequestEventArgs e)
        {
            this._bonusGame.CloseRequest -= BonusCloseRequest;
            DestroyBonus();

            _currentSlot.InitializeResourceComponents();
            _screen.SceneObject.AddChild(_currentSlot);
            SlotScreen.SceneObjectLocker = new SceneObjectLocker(_currentSlot);
        }

        /// <summary>
        /// Stops, detaches and destroys the open bonus game, if any; errors are logged.
        /// </summary>
        private void DestroyBonus()
        {
            // The field is cleared before teardown, so IsBonusGame turns false and a second call
            // returns early.
            var bonusGame = _bonusGame;
            if (bonusGame == null)
                return;

            _bonusGame = null;
            try
            {
                bonusGame.CloseRequest -= BonusCloseRequest;
                bonusGame.ShareBonusGame -= OnShareBonusGame;
                // Teardown runs in this order: notify, stop, detach its scene without
                // deactivation, unload, destroy. An exception at any step skips the remaining
                // steps and is only logged.
                bonusGame.WillBeDestroyed();
                bonusGame.Stop();
                _screen.SceneObject.RemoveChild(bonusGame.Scene, ComponentRemoveMode.None);
                bonusGame.Unload();
                bonusGame.Destroy();
            }
            catch (Exception e)
            {
                Log.Error("Something went wrong during bonus destroy", e);
            }
        }

        /// <summary>
        /// Shows the bonus recovery popup modally with the slot's content manager and returns the
        /// modal's result. The given action runs from the popup's Close event only for a true
        /// result. The popup is disposed in every case, including cancellation.
        /// </summary>
        private async Task<bool> ShowBonusPopup(Action action)
        {
            BonusRecoveryPopup popup = null;
            try
            {
                popup = await _screenFactory.BonusRecoveryPopup(_currentSlot.SlotContentManager);

                popup.Close += result =>
                {
                    if (result)
                        action();
                };

                return await Screen.ShowModal(popup, CancellationToken);
            }
            finally
            {
                if (popup != null)
                    popup.Dispose();
            }
        }
        /// <summary>
        /// Prepares a bonus start. The start action, marshalled to the game context, creates the
        /// mini-game, closes the mystery box notification and builds its loading screen, clearing
        /// the screen at once only when a loading scene exists. A restored bonus runs that action
        /// only if the recovery popup returns true, and stores the answer in the awaiter. A new
        /// bonus runs it on a worker thread. After that the slot's resource components are released
        /// and LaunchBonus runs.
        /// </summary>
        private async Task ProcessBonusGame(global::Plugin.MiniGame.StartParams startParams, ReelsEngine.Awaiter<bool> awaiter)
        {
            IPlugin miniGame = null;

            Action startAction =
               () => ContextMarshaller.Marshal(Static.Game, () =>
                {
                    var ct = CancellationToken;
                    miniGame = SlotGameFactory.CreateBonusGame(Parameters.GameInfo, startParams);
                    ct.ThrowIfCancellationRequested();

                    CloseMysteryBoxNotification();

                    miniGame.CreateLoadingScreen(Static.Game, _commonContentManager);
                    ct.ThrowIfCancellationRequested();

                    if (miniGame.LoadingScene != null)
                        ClearScreen();
                });

            if (startParams.IsRestored)
            {
                awaiter.Result = await ShowBonusPopup(startAction);
                // Declining recovery returns without launching; Handle(OnBonus) then computes
                // launched as false and releases the awaiter.
                if (!awaiter.Result)
                    return;
            }
            else await Task.Run(startAction);

            _currentSlot.DeinitializeResourceComponents();

            // A using over a null expression is allowed and disposes nothing, so the global
            // overlay is shown and later disposed only when the mini-game has no loading scene.
            using (miniGame.LoadingScene == null ? Static.OverlayManager.ShowGlobalOverlay() : null)
                await LaunchBonus(awaiter, miniGame, startParams);
        }

        /// <summary>
        /// Runs a bonus start from the slot. Cancellation finishes the stage or, for a reconnect,
        /// reloads the game.
        /// </summary>
        public async void Handle(OnBonus message)
        {
            IPlugin minigame = null;
            var awaiter = message.Awaiter;
            var startParams = message.StartParams;
            var launched = false;
            try
            {
                await ProcessBonusGame(startParams, awaiter);
                // A new bonus gives launched = true whatever awaiter.Result holds; a restored
                // bonus whose popup returned false gives launched = false.
                launched = !startParams.IsRestored || awaiter.Result;
            }
            catch (OperationCanceledException e)
            {
                try
                {
                    if (minigame != null)
                        minigame.Destroy();
                }
                catch (Exception ex)
                {
                    Log.Error("Something went wrong during minigame destroy", ex);
                }

                if (!(e is ReconnectInAppException))
                    FinishStage();
                else
                {
                    _stageManager.ReloadGame();
                }
            }
            finally
            {
                // The round awaiter is released here when no bonus was launched. A launched bonus
                // releases it when it closes.
                if (!launched)
                    awaiter.Release();
            }
        }

        /// <summary>
        /// After the reels stop, DOS availability is announced as true only when the DOS bonus
        /// reports it is available.
        /// </summary>
        public async void Handle(Stop message)
        {
            if (await _dosBonus.IsBonusAvailable)
                _eventAggregator.SendMessageAsync(new DosAvailabilityEvent(true));
        }

        /// <summary>
        /// Marks DOS unavailable at once, then queues the start with low priority and the unique
        /// flag. It waits on a completion source that the command's Result callback completes,
        /// whatever status it receives. If the collect returned level-up info, the level-change
        /// flow runs with a fresh awaiter and rate-us set to not show.
        /// </summary>
        public async void Handle(StartDOSEvent message)
        {
            _eventAggregator.SendMessageAsync(new DosAvailabilityEvent(false));

            DosStageResult result = null;
            var source = new TaskCompletionSource<bool>();
            Action<BrivaRix.Common.Stages.Lobby.CompletedStatus> resultAction = status =>
            {
                source.TrySetResult(true);
            };

            BrivaRix.Common.Stages.Lobby.BlockingActionQueue.Instance.AddAction(new BrivaRix.Common.Stages.Lobby.BlockingActionCommand(
                actionToExecute: async () =>
                {
                    if (await _dosBonus.IsBonusAvailable)
                        result = await StartDOS();
                },
                commandType: BrivaRix.Common.Stages.Lobby.BlockingActionCommandType.SlotStage_Handle_StartDOSEvent,
                isCompleted: () => IsCompleted,
                priority: BrivaRix.Common.Stages.Lobby.BlockingActionPriorityType.Low,
                isUnique: true) { Result = resultAction });

            // Waits until resultAction runs; result stays null if DOS was unavailable when the
            // command executed.
            await source.Task;

            if (result != null && result.DosLevelUpInfo != null)
                OnLevelChanged(new ReelsEngine.Awaiter<bool>(), new LevelChangedEventArgs(result.DosLevelUpInfo.levelRewards, RateStatus.NotShow));
        }

        private Task<DosStageResult> StartDOS()
        {
            return _dosBonus.TryCollect<DosStageResult>(this);
        }

        /// <summary>
        /// Acceleration marks DOS unavailable, as starting DOS does.
        /// </summary>
        public void Handle(Accelerate message)
        {
            _eventAggregator.SendMessageAsync(new DosAvailabilityEvent(false));
        }

        /// <summary>
        /// Hides the top panel and removes every child of the stage screen, the slot scene
        /// included, without deactivating them; BonusCloseRequest and CollectMGAP re-add the slot.
        /// </summary>
        private void ClearScreen()
        {
            _topPanelController.IsPanelVisible = false;
            _screen.SceneObject.RemoveAllChildren(ComponentRemoveMode.None);
        }

        /// <summary>
        /// Uses the full lobby rectangle, with the device's iPad and position-fix flags.
        /// </summary>
        private void SetLobbyCoordinateSystem()
        {
            SlotGameFactory.SetCoordinateSystem(Static.Game.DeviceScreen.LobbyCoordinateSystem, Static.Game.DeviceScreen.IsIPad, Static.Game.DeviceScreen.NeedFixPosition);
        }

        /// <summary>
        /// Moves the left edge right by the contest width and reduces the width by the same amount,
        /// keeping the full height.
        /// </summary>
        private void SetSlotCoordinateSystem(int contestwidth)
        {
            var r = Static.Game.DeviceScreen.LobbyCoordinateSystem;
            SlotGameFactory.SetCoordinateSystem(new Rectangle(contestwidth, 0, r.Right - contestwidth, r.Bottom), Static.Game.DeviceScreen.IsIPad, Static.Game.DeviceScreen.NeedFixPosition);
        }

        /// <summary>
        /// Slot events are blocked from a message with Started true until one with Started false
        /// arrives.
        /// </summary>
        public void Handle(InternalAnimation message)
        {
            _currentSlot.BlockEvents = message.Started;
        }

        /// <summary>
        /// Switches the slot to normal mode, adopts the session's user level when one is set, and
        /// hands any end-of-round data to the slot. In every outcome, including cancellation, the
        /// message's completion source is set canceled and the stage finishes.
        /// </summary>
        public async void Handle(ShowNormalEvent message)
        {
            try
            {
                _currentSlot.ShowNormalMode();
                var startParams = message.StartParams;

                // Если удалось проверить то что мы расходимся с сервером по уровню 
                // (например сервер более высокий уровень возвращает), 
                // то заменяем фактический уровень на уровень сервера 
                var realUser = GameSession.UserLevel;
                // The old level is read before syncing so the warning can log both values.
                var oldLevel = GameSession.CurrentLevel;

                if (realUser != null)
                {
                    GameSession.SyncUserLevel(realUser.levelNumber, realUser.levelExperience);
                    Log.WarnFormat("Synchronized user level with local level from command string: {0}. Previous level {1}", realUser.levelNumber, oldLevel);
                }

                //grab reward
                if (startParams != null)
                {
                    // The same winAmount fills both the reward amount and the total win amount.
                    var parameters = new SlotEndRoundParams
                    {
                        bet = startParams.Bet,
                        isFreespinRound = startParams.isFreespinRound,
                        rewardAmount = startParams.winAmount,
                        roundId = startParams.roundId,
                        totalWinAmount = startParams.winAmount
                    };
                    _currentSlot.OnReceiveShowNormalData(parameters);
                }
            }
            catch (OperationCanceledException) { }
            finally
            {
                message.TaskCompletionSource.SetCanceled();
                FinishStage();
            }
        }

        /// <summary>
        /// While double XP is still running, the awaiter is released at once. Otherwise user info
        /// is fetched with retries. If the XP multiplier feature is awarded, free double XP is set
        /// on the session and a popup shows four values: the minutes left, rounded up; the
        /// experience to the next level; the next level number; and the total-reward status when
        /// that feature is on.
        /// </summary>
        private async void OnFreeXpBigWinReceived(ReelsEngine.Awaiter awaiter)
        {
            var timeToEnd = GameSession.DoubleXpEndTime - DateTime.Now;
            // Example: an end time 90 seconds ahead gives positive ticks, so nothing is fetched
            // and the awaiter is released.
            if (timeToEnd.Ticks > 0)
            {
                if (awaiter != null)
                    awaiter.Release();
                return;
            }
            var userInfoResponse = await _pluginRequestFacade.CallAndRepeatWhileFails(() => _lobbyService.GetUserInfoAsync(), CancellationToken);

            var xpMuliplier = userInfoResponse.userInfo.GetFeature<Slots.Common.Lobby.Model.UserInfo.XPMultiplier>();
            if (xpMuliplier != null && xpMuliplier.Status == Slots.Common.Lobby.Model.UserInfo.FeatureStatus.Awarded)
            {
                GameSession.DoubleXpFree = true;
                try
                {
                    Analytics.Instance.FreeDoubleXpReceived(GameSession.CurrentLevel);

                    var popup = await _screenFactory.FreeDoubleXpPopup();
                    // Rounding up turns a remaining 90,000 ms, which is 1.5 minutes, into 2.
                    popup.Initialize((int)Math.Ceiling(TimeSpan.FromMilliseconds(xpMuliplier.timeToEnd).TotalMinutes),
                        GameSession.UserLevel.nextLevelExperience - GameSession.ExperienceController.CurrentExperience,
                        GameSession.CurrentLevel + 1,
                        _totalRewardController.IsFeatureEnabled ? _totalRewardController.CurrentStatus : null);

                    await Screen.ShowModal(popup, CancellationToken);
                    // The finally block still releases the awaiter after this return.
                    return;
                }
                catch (OperationCanceledException) { }
                finally
                {
                    awaiter.Release();
                }
            }
            else if (awaiter != null)
                awaiter.Release();
        }

        /// <summary>
        /// Takes an extra reference on the round awaiter for the whole method, balanced by the
        /// Release in finally, while the big or mega win popup is shown. Afterwards rate-us is
        /// shown at most once per event. It needs the new-triggers feature on, a Show status and an
        /// unhandled event, and the event is then marked handled.
        /// </summary>
        private async void OnExtraWinGained(ReelsEngine.Awaiter awaiter, ExtraWinType winType, LevelChangedEventArgs e)
        {
            try
            {
                awaiter.AddRef();
                AnimPopup popup = null;

                switch (winType)
                {
                    case ExtraWinType.BigWin:
                        {
                            popup = await _screenFactory.BigWinPopup().WithCancellation(CancellationToken);
                            break;
                        }
                    case ExtraWinType.MegaWin:
                        {
                            popup = await _screenFactory.MegaWinPopup().WithCancellation(CancellationToken);
                            break;
                        }
                    default:
                        break;
                }
                popup.Init();
                // The modal is shown with the default token, which can never be canceled, so stage
                // cancellation does not close it.
                await this.Screen.ShowModal(popup, default(CancellationToken), 0f);

                if (this._featuresChecker.IsEnabled(BrivaRix.Common.FeaturesChecker.FeatureType.NewRateUsTriggers)
                    && e.RateStatus == RateStatus.Show &&
                    !e.Handled)
                {
                    e.Handled = true;
                    await ShowRateUs();
                }
            }
            catch (OperationCanceledException) { }
            finally
            {
                awaiter.Release();
            }
        }

        #region event handlers
        private void SocialSharingServiceOnShareSucceeded(SharingBase sharingBase)
        {
            // Confirms a completed share with a toast that carries the sharing's title.
            _topPanelController.ShowToast(sharingBase.Title, "shared successfully");
        }

        private void ContestControllerOnPlayNewContest()
        {
            // Returns to the lobby scrolled to the contests section.
            CompleteStage(new BackToLobbyPluginStageResult() { Scroll = BrivaRix.Common.Stages.Lobby.LobbyScrollLocation.Contests });
        }

        private async void ContestControllerOnShareWin(int gameSubTypeId)
        {
            // Shares the contest win under the slot name for the given game id.
            var gameName = _pluginsFactory.GetSlotName(gameSubTypeId);
            await TryShare(new ContestWinSharing(gameName, gameSubTypeId));
        }

        private async void ContestControllerOnLogin()
        {
            // Contest login relogs in social network mode.
            await ReloginInSocialNetworkMode();
        }

        /// <summary>
        /// Choosing the game already running does nothing. Any other game is started through
        /// RunGameAsync with 0 as its second argument, and cancellation is ignored.
        /// </summary>
        private async void ContestControllerOnPlayGame(int gameSubTypeId)
        {
            if (Parameters.GameInfo.gameSubTypeId == gameSubTypeId)
                return;

            try
            {
                var gameInfo = _pluginsManager.GetGameInfo(gameSubTypeId);
                await RunGameAsync(gameInfo, 0);
            }
            catch (OperationCanceledException) { }
        }

        private void OnPointsChanged(long win)
        {
            // A negative win passes false to the contest refresh; zero or more passes true.
            _contestController.ForceUpdateContest(win >= 0);
        }

        #endregion

        /// <summary>
        /// The contest and the top panel are updated every frame, after the base stage.
        /// </summary>
        public override void Update(GameTime time)
        {
            base.Update(time);

            _contestController.Update(time);

            _topPanelController.Update(time);
        }

        public override void Resume()
        {
            base.Resume();

            // A resumed stage forces a contest refresh.
            _contestController.ForceUpdate();
        }

        /// <summary>
        /// Completes the stage with a lobby result whose room id comes from the plugins manager, or
        /// 1 when there is no current game. When a slot exists, its components are deinitialized
        /// first.
        /// </summary>
        private void FinishStage()
        {
            int roomId = 1;
            if (CurrentGame != null)
            {
                roomId = _pluginsManager.GetRoomIdForGame(CurrentGame.gameSubTypeId);
            }
            if (_currentSlot != null)
            {
                _currentSlot.DeinitializeComponents();
            }
            CompleteStage(new BackToLobbyPluginStageResult() { RoomIdForGame = roomId });
        }

        protected void OnNavigateBack()
        {
            // With a bonus game open, back goes to the bonus game instead of leaving the stage.
            if (_bonusGame != null)
                _bonusGame.OnNavigateBack();
            else
                FinishStage();
        }

        private void OnApiException()
        {
            FinishStage();
        }

        private void OnRetryingCanceled()
        {
            FinishStage();
        }

        /// <summary>
        /// Collects, waits for pending finalizers, then collects again, so objects released by
        /// finalizers are reclaimed too. It blocks the calling thread; in LaunchBonus that is the
        /// worker thread.
        /// </summary>
        public static void ClearResources()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        // Вызывается в случае шаринга бонуса и платного реплеем (SM-96536)
        public async void Handle(SocialSharingMessage message)
        {
            await TryShare(message.Sharing);
        }

        public async void Handle(RateUs message)
        {
            // The awaiter is released only after the rate-us flow has completed.
            await ShowRateUs();
            message.Awaiter.Release();
        }

        public void Handle(LevelReward message)
        {
            // Level rewards from the message go through the same level-change path as the slot's
            // LevelChanged event.
            OnLevelChanged(message.Awaiter, new LevelChangedEventArgs(message.Rewards, message.RateStatus));
        }

        public void Handle(FreeDoubleXP message)
        {
            // Reuses the big-win double-XP handler with the message's awaiter.
            OnFreeXpBigWinReceived(message.Awaiter);
        }
    }
}
