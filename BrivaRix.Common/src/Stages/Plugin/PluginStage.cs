/*
 * Hosts a slot game plugin inside a stage. It loads the plugin behind a loading screen and runs
 * it, and while a bonus-game plugin runs it keeps the suspended slot on a stack so the slot can be
 * resumed later. OnRun creates the slot through the factory, prepares the top panel, awaits
 * StartPluginAsync and then hands the plugin to RunPlugin, which wires its events to handlers here
 * and starts it. OnStartBonusGame follows the same load path for a bonus game and pushes the
 * stopped plugin on _plugins. OnCloseRequest and PopPlugin destroy the bonus game and resume the
 * popped plugin, or leave the stage when nothing is stacked. Coin, XP, sharing and popup handling
 * is driven by plugin events, while MGAP and DOS collection arrive as event-aggregator messages
 * and run through BlockingActionQueue. The nested TopPanelController sends top-panel back clicks,
 * coin clicks and relogin choices back to this stage.
 */
using BrivaRix.Common.Bonuses;
using BrivaRix.Common.FeaturesChecker;
using BrivaRix.Common.Managers;
using BrivaRix.Common.Managers.Contests;
using BrivaRix.Common.Managers.DepositBox;
using BrivaRix.Common.Managers.Jackpot;
using BrivaRix.Common.Managers.Payments;
using BrivaRix.Common.Managers.Plugins;
using BrivaRix.Common.Managers.SocialSharing;
using BrivaRix.Common.Managers.TotalRewardSocial;
using BrivaRix.Common.Screens;
using BrivaRix.Common.Screens.Plugin;
using BrivaRix.Common.Screens.Popups;
using BrivaRix.Common.Stages.Lobby;
using BrivaRix.Common.Stages.Panels;
using BrivaRix.Common.Stages.PayToReplay;
using ValvoRix.Infrastructure;
using ValvoRix.Infrastructure.Sound;
using Evtero;
using Plugin;
using Plugin.Common;
using Plugin.Common.Minigame;
using Plugin.Common.NameConventions;
using static Plugin.Common.Slot.Events.SlotEvents;
using Plugin.Common.VideoSlot;
using Plugin.VideoSlot;
using ReelsEngine;
using Slots.Common;
using Slots.Common.Analytics;
using Slots.Common.Analytics.EventStreaming;
using Slots.Common.Analytics.EventStreaming.Enums;
using Slots.Common.Authentication.Flow;
using Slots.Common.Authentication.SocialNetwork;
using Slots.Common.DeviceInfo;
using Slots.Common.Events;
using Slots.Common.Helpers;
using Slots.Common.Lobby;
using Slots.Common.Lobby.Model.Bonus;
using Slots.Common.Lobby.Model.Games;
using Slots.Common.Lobby.Model.UserInfo;
using Slots.Common.Machines;
using Slots.Common.Navigation;
using Slots.Common.Payments;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;
using FeatureStatus = Slots.Common.Lobby.Model.UserInfo.FeatureStatus;
using SoundManager = Slots.Common.SoundManager;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace BrivaRix.Common.Stages.Plugin
{
    /// <summary>
    /// Receives MGAP collection, DOS start, slot-stopped and spin-started messages from the event
    /// aggregator. Registration happens in OnLoad and OnRun, and removal happens in OnUnload.
    /// </summary>
    public class PluginStage : BasePluginStage<PluginStageParams>,
        IListener<CollectMGAPEvent>,
        IListener<StartDOSEvent>,
        IListener<SlotStoppedEvent>,
        IListener<SpinStartedEvent>
    {
        /// <summary>
        /// Sound asset that OnLoad preloads and FinishStage plays each time the stage heads back to
        /// the lobby.
        /// </summary>
        private const string BACK_TO_LOBBY = "BackToLobby.ogg";

        private readonly SoundManager _soundManager;

        public GameSubType CurrentGame
        {
            // Always the game the stage was opened for, even while a bonus game is the current
            // plugin. It supplies the analytics screen name in OnRun.
            get { return Parameters.GameInfo; }
        }

        public bool IsBonusGame
        {
            // True only while the running plugin is a bonus game, that is, after OnStartBonusGame
            // has pushed the slot beneath it. CollectMGAP and OnCloseRequest branch on this value.
            get { return _currentPlugin is IBonusGamePlugin; }
        }

        public override ReloginTarget ReloginTarget
        {
            // This stage reports Slot as its relogin target. The account-restore branch in
            // TopPanelController.OnRelogin passes Lobby explicitly instead.
            get { return ReloginTarget.Slot; }
        }

        private PluginScreen pluginScreen
        {
            // The constructor hands the base a new PluginScreen, and this property reads the base
            // _screen back as that type. It yields null if _screen is any other type.
            get { return _screen as PluginScreen; }
        }

        /// <summary>
        /// The plugin that is currently running and receiving events. It is null before the first
        /// RunPlugin and after OnUnload destroys it.
        /// </summary>
        private IPlugin _currentPlugin;
        /// <summary>
        /// Holds the plugins suspended beneath the current one. Each was stopped and unloaded but
        /// not destroyed, so ResumePlugin can load and run it again. Because it is a stack, nested
        /// bonus games unwind in reverse order.
        /// </summary>
        private readonly Stack<IPlugin> _plugins;
        /// <summary>
        /// The plugin whose loading scene is currently attached. ShowLoadingScreen sets it and
        /// HideLoadingScreen clears it. A non-null value makes IsLoadingInProgress true, and
        /// Handle(CollectMGAPEvent) then ignores the request.
        /// </summary>
        private IPlugin _loadingPlugin;
        private PluginFactory _pluginFactory
        {
            // Casts the base _pluginsFactory to PluginFactory, which provides CreateSlot,
            // CreateBonusGame and IsBonusGameSupported. Both names refer to the same object.
            get { return _pluginsFactory as PluginFactory; }
        }

        /// <summary>
        /// The last Count reported by PointsChanged while a bonus game is current. Each report
        /// overwrites it rather than adding to it. OnCloseRequest passes it to the resumed video
        /// slot and then resets it to zero.
        /// </summary>
        private double _bonusTotalWin;

        private bool IsLoadingInProgress
        {
            get { return _loadingPlugin != null; }
        }

        /// <summary>
        /// Refreshed from the features checker on every StartPluginAsync. It decides whether
        /// OnExtraWinGained or OnFreeSpinsPopupClosed shows the rate-us prompt, so only one of them
        /// ever does.
        /// </summary>
        private bool _isNewRateUsTriggersEnabled;

        private MgapBonus _mgap;
        private ISocialService _socilaService;
        private IBonus _dosBonus;
        private readonly IDeviceInfo _deviceInfo;
        private readonly IEventStreamWritersFactory _esWritersFactory;

        /// <summary>
        /// Passes most dependencies to the base together with a fresh PluginScreen. It keeps only
        /// what this class uses directly: sound, the MGAP and DOS bonuses, device info and the
        /// event-stream writer factory. It also creates the empty plugin stack.
        /// </summary>
        public PluginStage(TrsController totalRewardController,
            GoldenRoomManager goldenRoomManager,
            SocialNetworkRewardController socialNetworkRewardController,
            StageFactory stageFactory,
            Evtero.IComponentManager componentManager,
            ScreenFactory screenFactory,
            PluginFactory pluginFactory,
            IMachineManager machineManager,
            GameSession gameSession,
            LobbyService lobbyService,
            NavigationStackService navigationStackService,
            IEventAggregator eventAggregator,
            PluginsManager pluginsManager,
            SocialSharingService socialSharingService,
            Evtero.Content.IContentManager commonContentManager,
            AuthenticationFlowFacade authenticationFlowFacade,
            RequestFacade requestFacade,
            IApplicationMarketplace applicationMarketplace,
            UserSettings userSettings,
            SoundManager soundManager,
            ApplicationEventsAggregator applicationEventsAggregator,
            IDeviceInfo deviceInfo,
            IStageManager stageManager,
            FeaturesChecker.FeaturesChecker featuresChecker,
            BonusService bonusService,
            MgapBonus mgap,
            IBonus dosBonus,
            ISocialService socilaService,
            IMachineUnlockManager machineUnlockedManager,
            IEventStreamWritersFactory esWritersFactory,
            JackpotMiniGameController jackpotMiniGameController)
            : base(
                totalRewardController,
                gameSession,
                componentManager,
                socialNetworkRewardController,
                eventAggregator,
                stageManager,
                commonContentManager,
                navigationStackService,
                lobbyService,
                featuresChecker,
                applicationEventsAggregator,
                stageFactory,
                screenFactory,
                authenticationFlowFacade,
                socialSharingService,
                pluginsManager,
                pluginFactory,
                machineManager,
                applicationMarketplace,
                userSettings,
                requestFacade,
                new PluginScreen(componentManager),
                bonusService,
                goldenRoomManager,
                machineUnlockedManager,
                socilaService)
        {
            _soundManager = soundManager;

            _plugins = new Stack<IPlugin>();
            _mgap = mgap;
            _dosBonus = dosBonus;
            _socilaService = socilaService;
            _deviceInfo = deviceInfo;
            _esWritersFactory = esWritersFactory;

            BaseSoundManager.SubscribeToUserSettings(userSettings);
        }


        /// <summary>
        /// Attached to ShareSucceeded in OnLoad and detached in OnUnload. It shows a toast with the
        /// shared item's title.
        /// </summary>
        private void SocialSharingServiceOnShareSucceeded(SharingBase sharingBase)
        {
            _topPanelController.ShowToast(sharingBase.Title, "shared successfully");
        }

        /// <summary>
        /// This handler and OnApiException are attached to the request facade in OnLoad. When
        /// retries are cancelled or an API exception is raised, both leave the stage through
        /// FinishStage.
        /// </summary>
        private void OnRetryingCanceled()
        {
            FinishStage();
        }

        private void OnApiException()
        {
            FinishStage();
        }

        /// <summary>
        /// Sets up everything the stage needs before a plugin runs. It applies the static
        /// coordinate system for video slots, attaches and registers the screen, and hooks
        /// request-facade failures. It also builds the top panel and contest controllers and
        /// subscribes to their events. The aggregator listener added here is added again by
        /// Subscribe in OnRun.
        /// </summary>
        protected override void OnLoad()
        {
            Log.Debug("Loading PluginStage...");

            // Static settings shared by every VideoSlotPlugin, taken from the device screen.
            VideoSlotPlugin.SetCoordinateSystem(Static.Game.DeviceScreen.SlotCoordinateSystem, Static.Game.DeviceScreen.IsIPad, Static.Game.DeviceScreen.NeedFixPosition);

            _componentManager.Add(_screen.SceneObject);
            _navigationStackService.RegisterView(_screen);
            _pluginRequestFacade.RetryingCanceled += OnRetryingCanceled;
            _pluginRequestFacade.ApiException += OnApiException;

            // The top panel's coins click raises OnCheat, which TopPanelControllerOnOnCheat
            // forwards to the current plugin.
            _topPanelController = StageFactory.PluginTopPanelController(this);
            TopPanelControllerInstance.OnCheat += TopPanelControllerOnOnCheat;

            _soundManager.PreloadSound(BACK_TO_LOBBY);
            _soundManager.Load();

            // The contest controller is bound to this game and screen. Its four events can send
            // the player back to the lobby, share a win, relogin, or switch to another game.
            _contestController = StageFactory.PluginContestController(Parameters.GameInfo, _screen);
            _contestController.PlayNewContest += ContestControllerOnPlayNewContest;
            _contestController.ShareWin += ContestControllerOnShareWin;
            _contestController.Login += ContestControllerOnLogin;
            _contestController.PlayGame += ContestControllerOnPlayGame;

            _eventAggregator.AddListener(this);
            _socialSharingService.ShareSucceeded += SocialSharingServiceOnShareSucceeded;
        }

        private TopPanelController TopPanelControllerInstance
        {
            // OnLoad subscribes to OnCheat through this cast, so the factory must return the
            // nested TopPanelController type. Any other type makes this property return null.
            get { return _topPanelController as TopPanelController; }
        }

        private void TopPanelControllerOnOnCheat()
        {
            // Does nothing while no plugin has been run yet.
            if (_currentPlugin != null)
            {
                _currentPlugin.ActivateCheat();
            }
        }

        private async void ContestControllerOnShareWin(int gameSubTypeId)
        {
            var slotName = _pluginsFactory.GetSlotName(gameSubTypeId);
            await TryShare(new ContestWinSharing(slotName, gameSubTypeId));
        }

        /// <summary>
        /// Handles a contest asking to play a game. A request for the game already on this stage is
        /// ignored. Otherwise it looks up the game info and runs the game through the base
        /// RunGameAsync. Cancellation is swallowed, so a stage closed mid-switch ends silently.
        /// </summary>
        private async void ContestControllerOnPlayGame(int gameSubTypeId)
        {
            if (Parameters.GameInfo.gameSubTypeId == gameSubTypeId)
            {
                return;
            }

            try
            {
                var gameSubType = _pluginsManager.GetGameInfo(gameSubTypeId);                
                await RunGameAsync(gameSubType);
            }
            catch (OperationCanceledException)
            {
            }
        }

        private async void ContestControllerOnLogin()
        {
            await ReloginInSocialNetworkMode();
        }

        private void ContestControllerOnPlayNewContest()
        {
            // Returns to the lobby scrolled to its contests section.
            CompleteStage(new BackToLobbyPluginStageResult { Scroll = LobbyScrollLocation.Contests });
        }

        /// <summary>
        /// This method and Unsubscribe form a pair: OnRun calls Subscribe and OnUnload calls
        /// Unsubscribe.
        /// </summary>
        private void Subscribe()
        {
            _eventAggregator.AddListener(this);
        }

        private void Unsubscribe()
        {
            _eventAggregator.RemoveListener(this);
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
        /// The main load sequence. A locked game returns to the lobby at once. Otherwise the slot
        /// is created, the deposit box and jackpot panel are prepared, and the plugin is loaded
        /// behind its loading screen and then run. After that the contest, sharing, reward and
        /// mystery-gift flows start, and the MGAP check is queued. Failures are split between
        /// cancellation and every other exception.
        /// </summary>
        protected override async void OnRun()
        {
            Subscribe();

            if (_pluginsManager.IsLocked(Parameters.GameInfo))
            {
                // No plugin has been created yet, so nothing needs destroying.
                CompleteStage(new BackToLobbyPluginStageResult());
                return;
            }

            // NameConvention is updated with this game's id before the factory creates the slot.
            NameConvention.Update(Parameters.GameInfo.gameSubTypeId);
            _eventAggregator.SendMessageAsync<InboxRefreshEvent>();

            // This call sits outside the try, so a failure here reaches neither handler below, and
            // there is no plugin to destroy.
            IPlugin plugin = _pluginFactory.CreateSlot(Parameters.GameInfo);
            try
            {
                await InitDepositBox();
                InitJackpotPanel();

                ShowLoadingScreen(plugin);
                await StartPluginAsync(plugin);

                HideLoadingScreen();
                // The loading scene is removed before this check, so it is cleared even if the
                // stage was cancelled during load. A cancellation then goes to the handler below,
                // which destroys the plugin that never started.
                CancellationToken.ThrowIfCancellationRequested();

                RunPlugin(plugin);
                _contestController.Run();
                _socialSharingService.SendSharingsAsync(Screen);
                // Reads GameSession.UserBonusInfo, which is cleared two steps later, so a later
                // run in the session passes null.
                _socialNetworkRewardController.CollectRewardsWithPopup(GameSession.UserBonusInfo, Screen, CancellationToken);

                await CheckForRunMysteryGift();

                GameSession.UserBonusInfo = null;

                Analytics.Instance.ScreenShown(_pluginsFactory.GetSlotName(CurrentGame.gameSubTypeId));

                // Availability is checked only when the queue executes the action, not when it is
                // enqueued. The queue also receives IsCompleted as a predicate over this stage's
                // completion.
                var blockingAction = new BlockingActionCommand(async () =>
                {
                    var mgapAvailable = await _mgap.IsBonusAvailable;
                    if (mgapAvailable)
                    {
                        await _mgap.TryCollect<StageResultWithException>(this);
                    }
                }, BlockingActionCommandType.PluginStage_OnRun_MGAP, () => { return IsCompleted; }, BlockingActionPriorityType.Normal);
                BlockingActionQueue.Instance.AddAction(blockingAction);
            }
            catch (OperationCanceledException e)
            {
                try
                {
                    // Destroy errors are logged and swallowed so that the stage still finishes or
                    // reloads.
                    plugin.Destroy();
                }
                catch (Exception ex)
                {
                    Log.Error("Something went wrong during plugin destroy", ex);
                }

                if (!(e is ReconnectInAppException))
                {
                    FinishStage();
                }
                else
                {
                    _stageManager.ReloadGame();
                }
            }
            catch (Exception e)
            {
                // Any other load failure is logged. The plugin is then destroyed, the stage
                // returns to the lobby and the loading failure is reported to analytics.
                Log.Error("Something went wrong during plugin load", e);
                try
                {
                    plugin.Destroy();
                }
                catch (Exception ex)
                {
                    Log.Error("Something went wrong during plugin destroy", ex);
                }

                FinishStage();
                Analytics.Instance.SlotLoadingFailed();
            }
        }

        /// <summary>
        /// Tears the stage down. It removes the listener and calls the base unload. It hides any
        /// loading screen left by an interrupted load and fully destroys the current plugin. It
        /// then detaches the screen and destroys every suspended plugin. Finally it unloads the top
        /// panel and removes the share handler.
        /// </summary>
        protected override void OnUnload()
        {
            Unsubscribe();
            Log.Debug("Unloading Plugin stage...");
            base.OnUnload();

            HideLoadingScreen();

            if (_currentPlugin != null)
            {
                DestroyPlugin(_currentPlugin);
                _currentPlugin = null;
            }

            _componentManager.Remove(_screen.SceneObject);
            _navigationStackService.UnregisterView(_screen);
            _eventAggregator.RemoveListener(this);

            // Plugins on the stack were already stopped and unwired when the plugin above them
            // started, so only Destroy is called here. Each call has its own try, so one failure
            // does not skip the rest.
            foreach (var plugin in _plugins)
            {
                try
                {
                    plugin.Destroy();
                }
                catch (Exception e)
                {
                    Log.Error("Something went wrong during plugin destroy", e);
                }
            }

            _plugins.Clear();

            _topPanelController.Unload();

            _eventAggregator.RemoveListener(this);

            _socialSharingService.ShareSucceeded -= SocialSharingServiceOnShareSucceeded;

            Log.Debug("Unloading Plugin stage... OK");
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // The top panel and contest controllers are disposed only when disposing is true.
            if (disposing)
            {
                _topPanelController.DisposeIfNotNull();
                _contestController.DisposeIfNotNull();
            }
        }

        public override void Update(GameTime time)
        {
            base.Update(time);

            // Both controllers receive frame time after the base update.
            _contestController.Update(time);
            _topPanelController.Update(time);
        }

        public override void Resume()
        {
            base.Resume();

            // Refreshes contest data whenever the stage is resumed.
            _contestController.ForceUpdate();
        }

        /// <summary>
        /// Brings back a plugin that StopPlugin unloaded. It loads the plugin synchronously with no
        /// cancellation, unlike StartPluginAsync. For a slot it reports that the minigame has
        /// finished, then RunPlugin rewires the events and starts it. Machine downloads are paused
        /// around the reload.
        /// </summary>
        private async void ResumePlugin(IPlugin plugin)
        {
            _machineManager.PauseDownload();
            plugin.Load(CancellationToken.None);
            var slotPlugin = plugin as ISlotPlugin;
            if (slotPlugin != null)
            {
                slotPlugin.MinigameFinished();
            }
            RunPlugin(plugin);
            _machineManager.ResumeDownload();
        }

        public async void Handle(CollectMGAPEvent message)
        {
            // Requests that arrive while a loading screen is showing are dropped, not deferred.
            if (IsLoadingInProgress)
            {
                return;
            }

            // Availability is rechecked when the queued action runs. CollectMGAP then suspends a
            // running bonus game around the collection.
            var blockingAction = new BlockingActionCommand(async () =>
            {
                var mgapAvailable = await _mgap.IsBonusAvailable;
                if (mgapAvailable)
                {
                    await CollectMGAP();
                }
            }, BlockingActionCommandType.PluginStage_CollectMGAPEvent, () => { return IsCompleted; }, BlockingActionPriorityType.Normal);
            BlockingActionQueue.Instance.AddAction(blockingAction);
        }

        /// <summary>
        /// Together with the SpinStartedEvent handler, this offers DOS only between spins.
        /// Availability is announced as true after the slot stops, if the bonus is available, and
        /// as false as soon as a spin starts.
        /// </summary>
        public async void Handle(SlotStoppedEvent message)
        {
            var dosAvailable = await _dosBonus.IsBonusAvailable;
            if (dosAvailable)
            {
                _eventAggregator.SendMessageAsync(new DosAvailabilityEvent(true));
            }
        }

        public void Handle(SpinStartedEvent message)
        {
            _eventAggregator.SendMessageAsync(new DosAvailabilityEvent(false));
        }

        /// <summary>
        /// Hides the DOS offer, then queues the collection at low priority and waits until the
        /// queue reports the action complete. The result is captured by the closure. If the
        /// collection levelled the player up, the level-up goes through the same OnLevelChanged
        /// path that slot plugins raise, with RateStatus.None.
        /// </summary>
        public async void Handle(StartDOSEvent message)
        {
            _eventAggregator.SendMessageAsync(new DosAvailabilityEvent(false));

            DosStageResult result = null;

            var source = new TaskCompletionSource<bool>();

            // TrySetResult tolerates the callback firing more than once. Whatever the
            // CompletedStatus, the wait below resumes, and result stays null if the action never
            // assigned it.
            Action<CompletedStatus> onComplete = status => source.TrySetResult(true);

            var action = new BlockingActionCommand(async () =>
            {
                var dosAvailable = await _dosBonus.IsBonusAvailable;

                if (dosAvailable)
                {
                    result = await StartDOS();
                }
            }, BlockingActionCommandType.PluginStage_Handle_StartDOSEvent, () => { return IsCompleted; }, BlockingActionPriorityType.Low) { Result = onComplete };
            BlockingActionQueue.Instance.AddAction(action);
            await source.Task;

            if (result != null && result.DosLevelUpInfo != null)
            {
                OnLevelChanged(new Awaiter<bool>(), new LevelChangedEventArgs(result.DosLevelUpInfo.levelRewards, RateStatus.None));
            }
        }

        private Task<DosStageResult> StartDOS()
        {
            return _dosBonus.TryCollect<DosStageResult>(this);
        }

        /// <summary>
        /// If a bonus game is running, PopPlugin destroys it and resumes the slot beneath before
        /// the MGAP collection runs. Afterwards a resumed VideoSlotPlugin is asked to restore its
        /// bonus game. When nothing is stacked, PopPlugin finishes the stage instead.
        /// </summary>
        private async Task CollectMGAP()
        {
            var isNeedToRestoreBonusGame = false;
            if (IsBonusGame)
            {
                PopPlugin();
                isNeedToRestoreBonusGame = true;
            }

            await _mgap.TryCollect<StageResultWithException>(this);

            if (isNeedToRestoreBonusGame)
            {
                var vsPlugin = _currentPlugin as VideoSlotPlugin;
                if (vsPlugin != null)
                {
                    await vsPlugin.TryRestoreBonusGame();
                }
            }
        }

        /// <summary>
        /// Creates and loads a plugin with machine downloads paused. A feature-flag snapshot is
        /// passed to CreateAsync, and the rate-us flag is refreshed. A video slot that is not in
        /// free-spin mode then gets the stage's initial total bet through a jackpot bet controller.
        /// </summary>
        private async Task StartPluginAsync(IPlugin plugin)
        {
            Log.Debug("Starting plugin...");

            _machineManager.PauseDownload();

            var cancellationTokenSource = new CancellationTokenSource();
            // During loading, back cancels this token instead of leaving the stage. The finally
            // block restores FinishStage as the back handler.
            pluginScreen.HandleBack = cancellationTokenSource.Cancel;
            PluginFeatures pluginFeatures = new PluginFeatures
            {
                IsAutoSpinEnabled = _featuresChecker.IsEnabled(FeatureType.AutoSpin),
                IsFiveOfKindEnabled = _featuresChecker.IsEnabled(FeatureType.FiveOfKind),
                IsMegaWinEnabled = _featuresChecker.IsEnabled(FeatureType.MegaWin),
                IsBigWinEnabled = _featuresChecker.IsEnabled(FeatureType.BigWin),
                IsPayToReplayBonusEnabled = _featuresChecker.IsEnabled(FeatureType.PayToReplayBonusGame)
            };

            _isNewRateUsTriggersEnabled = _featuresChecker.IsEnabled(FeatureType.NewRateUsTriggers);

            try
            {
                await plugin.CreateAsync(Static.Game, CommonContentManager, _contestController.ContestPanelSceneObject, pluginFeatures, cancellationTokenSource.Token, _pluginRequestFacade, _socilaService, _eventAggregator);
                // Load runs on a thread-pool thread through Task.Run, and anything it throws
                // surfaces at this await.
                await Task.Run(() => plugin.Load(cancellationTokenSource.Token));

                var vsPlugin = plugin as VideoSlotPlugin;
                if (vsPlugin != null)
                {
                    // Skipped in free-spin mode, so the bet is left as the plugin restored it.
                    if (!vsPlugin.IsFreeSpinMode())
                    {
                        var jackpotBetController = new JackpotBetController(vsPlugin.GameFeatureManager, _eventAggregator);
                        jackpotBetController.TryToSetTotalBet(Parameters.InitialTotalBet);
                    }
                }
            }
            finally
            {
                // Runs on success, failure and cancellation alike, so the back handler and
                // downloads are always restored.
                pluginScreen.HandleBack = FinishStage;
                _machineManager.ResumeDownload();
            }
        }

        /// <summary>
        /// Shows the top panel and binds the screen to the plugin and the contest panel. It wires
        /// the slot-only, bonus-game-only and common events, starts the plugin and only then
        /// records it as current. StopPlugin removes exactly these subscriptions, so any handler
        /// added here must also be removed there.
        /// </summary>
        public void RunPlugin(IPlugin plugin)
        {
            _topPanelController.IsPanelVisible = true;
            pluginScreen.Initialize(plugin, _contestController.ContestPanel);

            var slotPlugin = plugin as ISlotPlugin;

            if (slotPlugin != null)
            {
                slotPlugin.StartBonusGameRequest += OnStartBonusGame;
                slotPlugin.BuyCoinsHandler += OnRunningOutOfCoins;
                slotPlugin.FreeSpinsPopupClosed += OnFreeSpinsPopupClosed;
                slotPlugin.GiftsPopupObtained += OnGiftsPopupObtained;
                slotPlugin.ExtraWinGained += OnExtraWinGained;
                slotPlugin.FreeXpBigWinReceived += OnFreeXpBigWinReceived;
                slotPlugin.ScatterPopupClosed += OnScatterPopupClosed;
                slotPlugin.SpinPressed += OnSpinPressed;
                slotPlugin.LevelChanged += OnLevelChanged;
            }

            var bonusGamePlugin = plugin as IBonusGamePlugin;
            if (bonusGamePlugin != null)
            {
                bonusGamePlugin.ShareBonusGame += OnShareBonusGame;
            }

            plugin.CloseRequest += OnCloseRequest;
            plugin.ExperienceChanged += OnExperienceChanged;
            plugin.ExperienceMultiplierChanged += OnExperienceMultiplierChanged;
            plugin.PointsChanged += PluginOnPointsChanged;

            plugin.Start();
            // Assigned after Start returns, so during Start _currentPlugin still refers to the
            // previous plugin.
            _currentPlugin = plugin;
        }

        private async void OnPayToPlayBonusGame(object sender, PayToPlayBonusGameEventArgs args)
        {
            try
            {
                var subStage = StageFactory.PayToReplaySubStage();
                var bonusGamePlugin = _currentPlugin as IBonusGamePlugin;
                subStage.Initialize(bonusGamePlugin, args.WinAmount, args.InitialBet, args.SubGameId, args.StartParams);
                subStage.CloseRequest += OnCloseRequest;
                subStage.ShareBonusGame += OnShareBonusGame;
                subStage.PointsChanged += PluginOnPointsChanged;

                PayToReplaySubStageResult result = await ShowSubStage<StageParamsBase, PayToReplaySubStageResult>(subStage, StageParamsBase.Empty);

                subStage.CloseRequest -= OnCloseRequest;
                subStage.ShareBonusGame -= OnShareBonusGame;
                subStage.PointsChanged -= PluginOnPointsChanged;

                if (result.IsError && !result.Succeed)
                {
                    args.ShowFinishPopup();
                    return;
                }

                if (result.Succeed)
                {
                    await _requestFacade.CallAndRepeatWhileFails(() => _lobbyService.GetUserInfoAsync(), Screen, CancellationToken.None);
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// Picks the popup for the win type and waits for its creation under the stage token. The
        /// popup is then shown with CancellationToken.None, so once it appears only closing it ends
        /// the wait. With new rate-us triggers enabled, the first win before any rating shows the
        /// rate-us prompt. Setting Handled on the shared event args keeps it from being shown
        /// twice.
        /// </summary>
        private async void OnExtraWinGained(ExtraWinType winType, LevelChangedEventArgs e)
        {
            try
            {
                AnimPopup popup = null;

                switch (winType)
                {
                    case ExtraWinType.BigWin:
                        popup = await _screenFactory.BigWinPopup().WithCancellation(CancellationToken);
                        break;
                    case ExtraWinType.MegaWin:
                        popup = await _screenFactory.MegaWinPopup().WithCancellation(CancellationToken);
                        break;
                    case ExtraWinType.FiveOfKinde:
                        popup = await _screenFactory.FiveOfKindePopup().WithCancellation(CancellationToken);
                        break;
                }

                popup.Init();

                await Screen.ShowModal(popup, CancellationToken.None, 0f);

                if (_isNewRateUsTriggersEnabled && e.RateStatus == RateStatus.BeforeFirstWin && !e.Handled)
                {
                    e.Handled = true;
                    await ShowRateUs();
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        private async void OnFreeXpBigWinReceived()
        {
            // A positive difference means a double-XP period is still running, and nothing is
            // offered.
            var diff = GameSession.DoubleXpEndTime - DateTime.Now;
            if (diff.Ticks > 0)
            {
                return;
            }

            try
            {
                // Fetches fresh user info, retrying until it succeeds, to learn whether a free XP
                // multiplier is waiting to be received.
                var response = await _requestFacade.CallAndRepeatWhileFails(() => _lobbyService.GetUserInfoAsync(), Screen, CancellationToken);
                var xpMultiplier = response.userInfo.GetFeature<XPMultiplier>();
                if (xpMultiplier != null && xpMultiplier.Status == FeatureStatus.AvailableToReceive)
                {
                    GameSession.DoubleXpFree = true;
                    Analytics.Instance.FreeDoubleXpReceived(GameSession.CurrentLevel);
                    var popup = await _screenFactory.FreeDoubleXpPopup().WithCancellation(CancellationToken);
                    TrsStatusType? status = null;
                    if (_totalRewardController.IsFeatureEnabled)
                    {
                        status = _totalRewardController.CurrentStatus;
                    }
                    // The minutes are rounded up from timeToEnd in milliseconds; for example,
                    // 90500 ms is about 1.51 minutes and shows as 2. The popup also receives the
                    // experience still needed for the next level and that level's number. It
                    // receives the TRS status only when that feature is enabled, otherwise null.
                    popup.Initialize((int)Math.Ceiling(TimeSpan.FromMilliseconds((double)xpMultiplier.timeToEnd).TotalMinutes), GameSession.UserLevel.nextLevelExperience - GameSession.ExperienceController.CurrentExperience, GameSession.CurrentLevel + 1, status);
                    await Screen.ShowModal(popup, CancellationToken);
                }
            }
            catch (OperationCanceledException)
            {
            }
        }


        private async void OnGiftsPopupObtained(object sender, GiftsFreeSpinsEventArgs eventArgs)
        {
            GiftFreeSpinsPopup popup = null;
            try
            {
                popup = await _screenFactory.GiftFreeSpinsPopup();
                popup.Init(eventArgs.CountFreeSpins, eventArgs.IsPlayedNowGiftsFreeSpins);
                await Screen.ShowModal(popup);
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                // The popup stays null if its creation failed, hence the conditional dispose. It
                // is disposed even after cancellation.
                popup?.Dispose();
            }
        }

        private async void OnScatterPopupClosed(object sender, ScatterEventArgs e)
        {
            // Shares only when the player chose sharing in the scatter popup.
            if (e.Share)
            {
                var slotName = _pluginsFactory.GetSlotName(e.GameId);
                await TryShare(new ScatterSharing(e.WinAmount, e.GameId, e.IconId, slotName));
            }
        }

        private async void OnShareBonusGame(object sender, BonusGameShareEventArgs e)
        {
            var slotName = _pluginsFactory.GetSlotName(e.GameId);
            await TryShare(new BonusGameSharing(slotName, e.WinAmount, e.GameId));
        }

        /// <summary>
        /// Shares free spins if the player asked to. The rate-us prompt shows here only when the
        /// new triggers are disabled, which complements OnExtraWinGained. Unlike that handler, this
        /// path does not check or set Handled.
        /// </summary>
        private async void OnFreeSpinsPopupClosed(object sender, FreeSpinsEventArgs e)
        {
            if (e.Share)
            {
                await TryShare(new FreeSpinsSharing());
            }

            if (!_isNewRateUsTriggersEnabled && e.RateStatus == RateStatus.BeforeFirstWin)
            {
                await ShowRateUs();
            }
        }

        /// <summary>
        /// Routes coin changes either through the simple add or through the slot path, depending on
        /// SimpleAdd. The double Count is truncated by the long cast, so 12.7 becomes 12. Contests
        /// refresh for non-negative counts, with the flag true only when the count is positive.
        /// During a bonus game the count is also remembered for OnCloseRequest.
        /// </summary>
        private void PluginOnPointsChanged(object sender, CountChangedEventArgs countChangedEventArgs)
        {
            if (countChangedEventArgs.SimpleAdd)
            {
                GameSession.AddToCoins((long)countChangedEventArgs.Count);
            }
            else
            {
                GameSession.AddToCoinsFromSlot((long)countChangedEventArgs.Count);
            }
            if (countChangedEventArgs.Count >= 0)
            {
                _contestController.ForceUpdateContest(countChangedEventArgs.Count > 0);
            }
            if (_currentPlugin is IBonusGamePlugin)
            {
                _bonusTotalWin = countChangedEventArgs.Count;
            }
        }

        /// <summary>
        /// Holds the Count from the last ExperienceChanged, which OnExperienceMultiplierChanged
        /// then passes to ExperienceController.Add. ExperienceChanged must therefore arrive first
        /// for the pair to use the matching value.
        /// </summary>
        private double _currentBet;

        private void OnExperienceChanged(object sender, CountChangedEventArgs countChangedEventArgs)
        {
            _currentBet = countChangedEventArgs.Count;

            GameSession.ExperienceController.AnimateIndicator();
        }

        private void OnExperienceMultiplierChanged(object sender, CountChangedEventArgs countChangedEventArgs)
        {
            GameSession.ExperienceController.Add(_currentBet, countChangedEventArgs.Count);
        }

        /// <summary>
        /// Stops and unloads a plugin but keeps it alive, so ResumePlugin can load and run it
        /// again. It hides the top panel, releases the screen and removes every subscription
        /// RunPlugin made. Destroying the plugin is left to DestroyPlugin or OnUnload.
        /// </summary>
        private void StopPlugin(IPlugin plugin)
        {
            plugin.Stop();
            _topPanelController.IsPanelVisible = false;
            pluginScreen.Deinitialize();
            plugin.Unload();

            var slotPlugin = plugin as ISlotPlugin;

            if (slotPlugin != null)
            {
                slotPlugin.StartBonusGameRequest -= OnStartBonusGame;
                slotPlugin.BuyCoinsHandler -= OnRunningOutOfCoins;
                slotPlugin.FreeSpinsPopupClosed -= OnFreeSpinsPopupClosed;
                slotPlugin.GiftsPopupObtained -= OnGiftsPopupObtained;
                slotPlugin.ScatterPopupClosed -= OnScatterPopupClosed;
                slotPlugin.ExtraWinGained -= OnExtraWinGained;
                slotPlugin.FreeXpBigWinReceived -= OnFreeXpBigWinReceived;
                slotPlugin.SpinPressed -= OnSpinPressed;
                slotPlugin.LevelChanged -= OnLevelChanged;
            }

            var bonusGamePlugin = plugin as IBonusGamePlugin;
            if (bonusGamePlugin != null)
            {
                bonusGamePlugin.ShareBonusGame -= OnShareBonusGame;
            }

            plugin.CloseRequest -= OnCloseRequest;
            plugin.ExperienceChanged -= OnExperienceChanged;
            plugin.ExperienceMultiplierChanged -= OnExperienceMultiplierChanged;
            plugin.PointsChanged -= PluginOnPointsChanged;
        }

        /// <summary>
        /// Bonus games are told they will be destroyed before being stopped. Every error is logged
        /// and swallowed, so PopPlugin and OnUnload carry on afterwards.
        /// </summary>
        private void DestroyPlugin(IPlugin plugin)
        {
            try
            {
                var bgPlugin = plugin as IBonusGamePlugin;
                if (bgPlugin != null)
                {
                    bgPlugin.WillBeDestroyed();
                }

                StopPlugin(plugin);

                plugin.Destroy();
            }
            catch (Exception e)
            {
                Log.Error("Something went wrong during plugin destroy", e);
            }
        }

        /// <summary>
        /// A forced close during a bonus game leaves the stage. Any other close pops the plugin
        /// stack, and a recorded bonus win is passed to a resumed video slot, truncated to int so
        /// 1234.9 becomes 1234. If the request carries StartParams, another bonus game starts at
        /// once with replay requested.
        /// </summary>
        private void OnCloseRequest(object sender, CloseRequestEventArgs e)
        {
            if (e.IsForceClose && IsBonusGame)
            {
                FinishStage();
                return;
            }

            PopPlugin();

            var vsPlugin = _currentPlugin as VideoSlotPlugin;
            if (vsPlugin != null)
            {
                if (_bonusTotalWin > 0)
                {
                    vsPlugin.OnBonusWin((int)_bonusTotalWin);
                    _bonusTotalWin = 0;
                }
            }

            if (e.StartParams != null)
            {
                var args = new MiniGameEventArgs(e.StartParams);
                args.IsNeedReplayBonus = true;
                OnStartBonusGame(null, args);
            }
        }

        private void ShowLoadingScreen(IPlugin plugin)
        {
            // Setting this marks a load as in progress, which makes Handle(CollectMGAPEvent)
            // ignore requests until HideLoadingScreen clears it.
            _loadingPlugin = plugin;
            plugin.CreateLoadingScreen(Static.Game, CommonContentManager);
            _screen.SceneObject.AddChild(plugin.LoadingScene);
        }

        /// <summary>
        /// Calling this with nothing loading does nothing, which lets OnUnload call it
        /// unconditionally. The scene is removed and destroyed only if the plugin created one, but
        /// the loading marker is cleared either way.
        /// </summary>
        private void HideLoadingScreen()
        {
            if (_loadingPlugin != null)
            {
                if (_loadingPlugin.LoadingScene != null)
                {
                    _screen.SceneObject.RemoveChild(_loadingPlugin.LoadingScene);
                    _loadingPlugin.DestroyLoadingScreen();
                }

                _loadingPlugin = null;
            }
        }

        /// <summary>
        /// A sub-game without bonus-game support only tells the slot that the minigame has
        /// finished, and the slot keeps running. Otherwise the slot is stopped and the bonus game
        /// is created and loaded behind its own loading screen. The slot is pushed and the bonus
        /// game run only after the load succeeds. Cancellation destroys the bonus game and reloads
        /// or finishes the stage.
        /// </summary>
        private async void OnStartBonusGame(object sender, MiniGameEventArgs e)
        {
            if (!_pluginFactory.IsBonusGameSupported(_currentPlugin.SubGameId))
            {
                var slotPlugin = _currentPlugin as ISlotPlugin;
                if (slotPlugin != null)
                {
                    slotPlugin.MinigameFinished();
                }

                return;
            }

            StopPlugin(_currentPlugin);
            IPlugin minigame = _pluginFactory.CreateBonusGame(Parameters.GameInfo, e.StartParams);
            try
            {
                CloseMysteryBoxNotification();
                ShowLoadingScreen(minigame);
                await StartPluginAsync(minigame);
                HideLoadingScreen();

                // Pushed only after a successful load, so the stack stays as it was if the load
                // fails.
                _plugins.Push(_currentPlugin);
                RunPlugin(minigame);
            }
            catch (OperationCanceledException ex)
            {
                try
                {
                    minigame.Destroy();
                }
                catch (Exception destroyException)
                {
                    Log.Error("Something went wrong during plugin destroy", destroyException);
                }

                if (!(ex is ReconnectInAppException))
                {
                    FinishStage();
                }
                else
                {
                    _stageManager.ReloadGame();
                }
            }
            catch (Exception)
            {
                try
                {
                    minigame.Destroy();
                }
                catch (Exception ex)
                {
                    Log.Error("Something went wrong during plugin destroy", ex);
                }

                // The stopped plugin is still current and was never pushed here. With an empty
                // stack this ends the stage; otherwise the stopped plugin is destroyed and the one
                // below it resumes.
                PopPlugin();
                Analytics.Instance.BonusGameLoadingFailed();
            }
        }

        /// <summary>
        /// With plugins stacked, it destroys the current plugin and resumes the top of the stack.
        /// With an empty stack, closing the current plugin means leaving the stage.
        /// </summary>
        private void PopPlugin()
        {
            if (_plugins.Count > 0)
            {
                if (_currentPlugin != null)
                {
                    DestroyPlugin(_currentPlugin);
                }

                IPlugin plugin = _plugins.Pop();
                ResumePlugin(plugin);
                _currentPlugin = plugin;
            }
            else
            {
                FinishStage();
            }
        }

        /// <summary>
        /// Plays the return sound and completes the stage with the room of the current plugin's
        /// sub-game. The room id falls back to 1 when no plugin has run.
        /// </summary>
        private void FinishStage()
        {
            _soundManager.PlaySound(BACK_TO_LOBBY, false);

            var roomId = 1;
            if (_currentPlugin != null)
            {
                roomId = _pluginsManager.GetRoomIdForGame(_currentPlugin.SubGameId);
            }
            CompleteStage(new BackToLobbyPluginStageResult { RoomIdForGame = roomId });
        }

        /// <summary>
        /// Announces that a popup is open and shows one of two popups. When the plugin supplies
        /// FixBetEvent, it shows the insufficient-funds popup, whose Play choice invokes
        /// FixBetEvent. Otherwise it shows the out-of-coins popup. After the wait it announces the
        /// popup closed and notifies a video slot.
        /// </summary>
        private async void OnRunningOutOfCoins(object sender, BuyCoinsEventArgs e)
        {
            _eventAggregator.SendMessageAsync<PopupIsOpened>();

            var awaiter = new Awaiter();

            if (e.FixBetEvent != null)
            {
                ShowInsufficientFundsPopup(awaiter, () => e.FixBetEvent(this, EventArgs.Empty));
            }
            else
            {
                ShowRunningOutOfCoinsPopup(awaiter);
            }

            // Both popup methods call AddRef before their first await, so the reference is taken
            // synchronously before this line waits. They call Release once their popup closes or a
            // personal offer is shown, and that happens before any purchase starts.
            await awaiter;

            _eventAggregator.SendMessageAsync<PopupIsClosed>();

            var slotPlugin = _currentPlugin as VideoSlotPlugin;

            if (slotPlugin != null)
                slotPlugin.PopupOnClose();
        }

        /// <summary>
        /// Keeps a global overlay up while the RunOutOfMoney application event is raised and the
        /// popup is shown. If that event displayed a personal offer, no popup appears. Choosing
        /// BuyCoins posts a buy action under a new transaction funnel id and opens the purchase
        /// with that id, after the overlay has been disposed.
        /// </summary>
        protected async void ShowRunningOutOfCoinsPopup(Awaiter awaiter)
        {
            try
            {
                OutOfCoinsPopupResult popupResult;
                using (Static.OverlayManager.ShowGlobalOverlay(null))
                {
                    awaiter.AddRef();
                    var eventResult = await _applicationEventsAggregator.RaiseEvent(ApplicationEventType.RunOutOfMoney);

                    if (eventResult.HasFlag(EventResultFlags.PerosonalOfferDisplayed))
                    {
                        awaiter.Release();
                        return;
                    }

                    var popup = await _screenFactory.OutOfCoinsPopup();
                    popupResult = await Screen.ShowModal(popup);
                    awaiter.Release();
                }

                if (popupResult == OutOfCoinsPopupResult.BuyCoins)
                {
                    var esWriter = _esWritersFactory.CreatePaymentsWriterWithNewTranFunnelId();
                    esWriter.PostUserBuyActionEvent(BuyActionSource.InsufficientFundsRunOut, _deviceInfo, ApplicationState.SlotPlay);
                    _topPanelController.BuyCoins(esWriter.TranFunnelId, TransactionSource.InsufficientFundsRunOut);
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// Follows the same flow as ShowRunningOutOfCoinsPopup but raises RunOutOfCoins. Besides
        /// BuyCoins, the popup can return Play, which runs betAction; any other result does
        /// nothing.
        /// </summary>
        protected async void ShowInsufficientFundsPopup(Awaiter awaiter, Action betAction)
        {
            try
            {
                InsufficientFundsPopupResult popupResult;
                using (Static.OverlayManager.ShowGlobalOverlay(null))
                {
                    awaiter.AddRef();
                    var eventResult = await _applicationEventsAggregator.RaiseEvent(ApplicationEventType.RunOutOfCoins);

                    if (eventResult.HasFlag(EventResultFlags.PerosonalOfferDisplayed))
                    {
                        awaiter.Release();
                        return;
                    }

                    var popup = await _screenFactory.InsufficientFundsPopup();
                    popupResult = await Screen.ShowModal(popup);
                    awaiter.Release();
                }

                switch (popupResult)
                {
                    case InsufficientFundsPopupResult.BuyCoins:
                        var esWriter = _esWritersFactory.CreatePaymentsWriterWithNewTranFunnelId();
                        esWriter.PostUserBuyActionEvent(BuyActionSource.InsufficientFundsRunOut, _deviceInfo, ApplicationState.SlotPlay);
                        _topPanelController.BuyCoins(esWriter.TranFunnelId, TransactionSource.InsufficientFundsRunOut);
                        break;
                    case InsufficientFundsPopupResult.Play:
                        betAction();
                        break;
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// The plugin-stage top panel. It must be given its stage through Attach before the back
        /// click or relogin handlers run, because they call into _pluginStage. Init shows the panel
        /// in plugin state and subscribes to back and coin clicks, and Unload removes both
        /// subscriptions.
        /// </summary>
        public class TopPanelController : TopPanelControllerBase
        {
            /// <summary>
            /// Initialised to an empty delegate, so raising it with no subscribers does not throw.
            /// </summary>
            public event Action OnCheat = delegate { };

            private PluginStage _pluginStage;


            protected override StageBase Stage
            {
                get { return _pluginStage; }
            }

            protected override ApplicationState ApplicationState
            {
                get { return ApplicationState.SlotPlay; }
            }

            public TopPanelController(TrsController totalRewardController,
                FeaturesChecker.IFeaturesChecker featuresChecker, 
                TopPanel topPanel, 
                GameSession gameSession, 
                UserSettings userSettings, 
                ScreenFactory screenFactory, 
                IDeviceInfo deviceInfo, 
                IApplicationMarketplace applicationMarketplace, 
                EventAggregator eventAggregator, 
                LobbyService lobbyService, 
                RequestFacade requestFacade, 
                PaymentPagesManager paymentPagesManager,
                CoinsAnimator coinsAnimator,
                ApplicationEventsAggregator applicationEventsAggregator,
                PersonalOffersService personalOffersService,
                StageFactory stageFactory,
                CompatibilityManager compatibilityManager,
                DepositBoxController depositBoxController,
                TooltipController tooltipController,
                Payment.IPaymentFacade paymentFacade,
                IEventStreamWritersFactory esWritersFactory,
                JackpotTopPanelController jackpotTopPanelController,
                FullScreenController fullscreenController)
                : base(
                    totalRewardController,
                    featuresChecker, 
                    topPanel,
                    gameSession,
                    userSettings, 
                    screenFactory,
                    deviceInfo,
                    applicationMarketplace, 
                    Static.Game.ComponentManager, 
                    eventAggregator, 
                    lobbyService, 
                    requestFacade, 
                    paymentPagesManager,
                    coinsAnimator,
                    applicationEventsAggregator,
                    personalOffersService,
                    stageFactory,
                    compatibilityManager,
                    depositBoxController,
                    tooltipController,
                    paymentFacade,
                    esWritersFactory,
                    jackpotTopPanelController,
                    fullscreenController)
            {
            }

            public void Attach(PluginStage stage)
            {
                _pluginStage = stage;
            }

            protected override void Init()
            {
                base.Init();

                // Makes the top panel visible and lets it receive input again before it switches
                // to plugin state.
                _topPanel.Screen.SceneObject.Hidden = false;
                _topPanel.Screen.SceneObject.BlockEvents = false;

                _topPanel.SwitchToState(TopPanel.State.Plugin);
                _topPanel.BackClick += OnBackClick;
                _topPanel.CoinsClick += TopPanelOnCoinsClick;
            }

            protected override async Task BoughtCoins(long amount, bool goldenRoomRequested)
            {
                await base.BoughtCoins(amount, goldenRoomRequested);
            }

            private void TopPanelOnCoinsClick()
            {
                // A coin click raises OnCheat, which PluginStage forwards to the running plugin.
                OnCheat();
            }

            public override void Unload()
            {
                _topPanel.BackClick -= OnBackClick;
                _topPanel.CoinsClick -= TopPanelOnCoinsClick;
                base.Unload();
            }

            private void OnBackClick()
            {
                _pluginStage.FinishStage();
            }

            /// <summary>
            /// Connecting to Facebook relogins in social-network mode. Logout first asks for
            /// confirmation in a popup and relogins standalone only on a confirmed Logout, ignoring
            /// cancellation. Account restore relogins standalone with the Lobby target.
            /// </summary>
            protected override async void OnRelogin(SettingsPopupResultType logout)
            {
                switch (logout)
                {
                    case SettingsPopupResultType.ConnectToFacebook:
                        await _pluginStage.ReloginInSocialNetworkMode();
                        break;
                    case SettingsPopupResultType.Logout:
                        try
                        {
                            var popup = await _screenFactory.LogoutPopup();
                            var result = await _pluginStage.Screen.ShowModal(popup);
                            if (result == LogoutPopupResult.Logout)
                            {
                                await _pluginStage.ReloginInStandaloneMode();
                            }
                        }
                        catch (OperationCanceledException)
                        {
                        }
                        break;
                    case SettingsPopupResultType.AccountRestore:
                        await _pluginStage.ReloginInStandaloneMode(ReloginTarget.Lobby);
                        break;
                }
            }
        }
    }
}
