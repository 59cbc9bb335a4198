/*
 * Runs a stage's top panel. It turns panel clicks, game-session changes, coin-animator callbacks
 * and aggregator events into panel redraws, tooltip messages and purchase flows. The constructor
 * stores each dependency and calls Init, which subscribes the handlers, seeds the shown balance
 * and sets the double XP and personal offer states. Unload removes those subscriptions, hides the
 * panel and cancels the shared token source. Popups, sub stages and purchases are queued on
 * BlockingActionQueue at low priority with Stage.IsCompleted as the predicate, and Update must run
 * each frame to drive payment pages and expire the sale and double XP timers.
 */
#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using BrivaRix.Common.FeaturesChecker;
using BrivaRix.Common.Managers;
using BrivaRix.Common.Managers.AccountRestoration;
using BrivaRix.Common.Managers.DepositBox;
using BrivaRix.Common.Managers.Jackpot;
using BrivaRix.Common.Managers.Payments;
using BrivaRix.Common.Managers.TotalRewardSocial;
using BrivaRix.Common.Payment;
using BrivaRix.Common.Screens;
using BrivaRix.Common.Screens.Popups;
using BrivaRix.Common.Stages.BuyCoins;
using BrivaRix.Common.Stages.DoubleXp;
using BrivaRix.Common.Stages.Lobby;
using BrivaRix.Common.Stages.PersonalOffers;
using BrivaRix.Common.Utils;
using Evtero;
using Newtonsoft.Json;
using Plugin.Common.Slot.Events;
using static Plugin.Common.Slot.Events.BetEvents;
using Slots.Common;
using Slots.Common.Analytics;
using Slots.Common.Analytics.EventStreaming;
using Slots.Common.Analytics.EventStreaming.Enums;
using Slots.Common.Analytics.EventStreaming.Payments;
using Slots.Common.DeviceInfo;
using Slots.Common.Events;
using static Slots.Common.Events.DepositBoxEvents;
using static Slots.Common.Events.TooltipEvents;
using Slots.Common.Helpers;
using Slots.Common.Lobby;
using Slots.Common.Lobby.Model.Payments;
using Slots.Common.Lobby.Model.PersonalOffers;
using Slots.Common.Lobby.Model.UserInfo;
using FeatureStatus = Slots.Common.Lobby.Model.UserInfo.FeatureStatus;
using Slots.Common.Payments;
using Slots.Common.Utils;
using XLog;

#endregion

namespace BrivaRix.Common.Stages.Panels
{
    /// <summary>
    /// Init registers the instance with the event aggregator, so the Handle methods below receive
    /// the ten listed event types. Unload and Dispose each remove it again. Subclasses supply
    /// ApplicationState, Stage and OnRelogin, and can override the click handlers, BoughtCoins and
    /// GoToGoldenRoom.
    /// </summary>
    public abstract class TopPanelControllerBase :
        IListener<UserInfoLoadedEvent>,
        IListener<PurchaseRestoredEvent>,
        IListener<PurchaseRestoreFailedEvent>,
        IListener<InboxUnreadMessagesEvent>,
        IListener<GameResumedEvent>,
        IListener<Slots.Common.Events.FullScreenSwitchEvent>,
        IListener<TooltipDisabledEvent>,
        IListener<BetInfoChanged>,
        IListener<DepositBoxOnTheWayEvent>,
        IListener<UserStatusMessage>,
        ITopPanelController,
        IDisposable
    {
        /// <summary>
        /// Its token is passed to every CallAndRepeatWhileFails user info refresh in this class,
        /// and each of those callers catches OperationCanceledException. Unload cancels it, and
        /// nothing here creates a new source, so the token stays cancelled after Unload.
        /// </summary>
        protected CancellationTokenSource CancellationTokenSource = new CancellationTokenSource();
        protected readonly TrsController _totalRewardController;
        private readonly IFeaturesChecker _featuresChecker;
        protected TopPanel _topPanel;
        protected readonly GameSession _gameSession;
        protected readonly UserSettings _userSettings;
        protected readonly ScreenFactory _screenFactory;
        protected readonly IDeviceInfo _deviceInfo;
        protected readonly IApplicationMarketplace ApplicationMarketplace;
        protected readonly IComponentManager _componentManager;
        private readonly EventAggregator _eventAggregator;
        private readonly LobbyService _lobbyService;
        private readonly RequestFacade _requestFacade;
        private readonly IPaymentFacade _paymentFacade;
        private readonly PaymentPagesManager _paymentPagesManager;
        private PersonalOfferSubStage _activePersonalOfferSubStage;
        private static readonly Logger Log = LogManager.Default.GetLogger(typeof(TopPanelControllerBase).Name);
        /// <summary>
        /// Last balance reported by CoinsChanged, or read from the session in Init. It is the start
        /// point of the count-up animation and the value shown when the coin animator finishes all
        /// its animations.
        /// </summary>
        private long _lastCoins;
        /// <summary>
        /// The running balance count-up, if any. GameSessionOnCoinsChanged replaces it, so at most
        /// one runs at a time, and Unload disposes it.
        /// </summary>
        private Animator _balanceAnimator;
        private readonly CoinsAnimator _coinsAnimator;
        private readonly ApplicationEventsAggregator _applicationEventsAggregator;
        private readonly AccountRestorationManager _accountRestorationManager;
        private readonly PersonalOffersService _personalOffersService;
        private readonly StageFactory _stageFactory;
        private readonly CompatibilityManager _compatibilityManager;
        private readonly DepositBoxController _depositBoxController;
        private readonly TooltipController _tooltipController;
        private readonly IEventStreamWritersFactory _esWritersFactory;
        private readonly JackpotTopPanelController _jackpotTopPanelController;
        /// <summary>
        /// Count from the latest InboxUnreadMessagesEvent, reused each time the inbox badge is
        /// redrawn after the menu tooltip opens or closes.
        /// </summary>
        private int _unreadMessages;
        private readonly FullScreenController _fullscreenController;
        /// <summary>
        /// True only while the XPMultiplier feature is On. Update clears it when the end time
        /// passes, which queues the ended popup once per activation.
        /// </summary>
        private bool _doubleXpActivated;
        private bool _isPanelVisible;
        /// <summary>
        /// True while a personal offer is running. Update polls the end time and clears this flag
        /// when the time has passed.
        /// </summary>
        private bool _saleActivated;
        /// <summary>
        /// Set when a double XP purchase must first wait for a pending purchase restore. The
        /// PurchaseRestoredEvent handler clears it and reopens the double XP purchase after a coins
        /// restore.
        /// </summary>
        private bool _isNeedShowBuyDoubleXp;
        /// <summary>
        /// Max-bet state from the previous BetInfoChanged, so the max-bet tooltip is sent only when
        /// the state turns on.
        /// </summary>
        private bool _lastIsMaxBetState;

        protected TopPanelControllerBase(TrsController totalRewardController,
            IFeaturesChecker featuresChecker,
            TopPanel topPanel,
            GameSession gameSession,
            UserSettings userSettings,
            ScreenFactory screenFactory,
            IDeviceInfo deviceInfo,
            IApplicationMarketplace applicationMarketplace,
            IComponentManager componentManager,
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
            IPaymentFacade paymentFacade,
            IEventStreamWritersFactory esWritersFactory,
            JackpotTopPanelController jackpotTopPanelController,
            FullScreenController fullscreenController)
        {
            _totalRewardController = totalRewardController;
            _featuresChecker = featuresChecker;
            _topPanel = topPanel;
            _gameSession = gameSession;
            _userSettings = userSettings;
            _screenFactory = screenFactory;
            _deviceInfo = deviceInfo;
            ApplicationMarketplace = applicationMarketplace;
            _componentManager = componentManager;
            _eventAggregator = eventAggregator;
            _lobbyService = lobbyService;
            _requestFacade = requestFacade;
            _paymentPagesManager = paymentPagesManager;
            _coinsAnimator = coinsAnimator;
            _applicationEventsAggregator = applicationEventsAggregator;
            _personalOffersService = personalOffersService;
            _stageFactory = stageFactory;
            _compatibilityManager = compatibilityManager;
            _depositBoxController = depositBoxController;
            _tooltipController = tooltipController;
            _paymentFacade = paymentFacade;
            _esWritersFactory = esWritersFactory;
            _jackpotTopPanelController = jackpotTopPanelController;
            _fullscreenController = fullscreenController;

            // Init is virtual and runs from this constructor, so an override executes before the
            // derived class's own constructor body and cannot rely on fields that body sets.
            Init();
        }

        /// <summary>
        /// Used by subclasses and in the buy-action analytics events as the state the purchase was
        /// started from.
        /// </summary>
        protected abstract ApplicationState ApplicationState { get; }
        /// <summary>
        /// Each queued command uses Stage.IsCompleted as its predicate, and every sub stage and
        /// modal here is shown through Stage or its Screen.
        /// </summary>
        protected abstract StageBase Stage { get; }

        /// <summary>
        /// Showing the panel unblocks and unhides its scene object and adds it to the component
        /// manager. Hiding it reverses both steps.
        /// </summary>
        public bool IsPanelVisible
        {
            get { return _isPanelVisible; }
            set
            {
                // Setting the same value again returns at once, so the scene object is never added
                // or removed twice by repeated sets.
                if (value == _isPanelVisible) return;
                _isPanelVisible = value;

                _topPanel.Screen.SceneObject.BlockEvents = !value;
                _topPanel.Screen.SceneObject.Hidden = !value;

                if (value)
                {
                    // If the object is already present, the flags have still been updated, but the
                    // add is skipped and only a warning is logged.
                    if (_componentManager.Contains(_topPanel.Screen.SceneObject))
                    {
                        Log.Warn("Top panel double insertion");
                        return;
                    }
                    _componentManager.Add(_topPanel.Screen.SceneObject);
                }
                else
                {
                    _componentManager.Remove(_topPanel.Screen.SceneObject);
                }
            }
        }

        public IDeviceInfo DeviceInfo { get { return _deviceInfo; } }
        public IEventStreamWritersFactory EventStreamWritersFactory { get { return _esWritersFactory; } }

        /// <summary>
        /// Fire-and-forget toast: when state is null it defaults to ShareToast.State.Show. The
        /// toast is placed at x equal to the coordinate system width, y 0, stays for 4000 ms, and
        /// is then removed with DestroyOnInactive. Callers do not wait for it.
        /// </summary>
        public async void ShowToast(string line0, string line1 = null, FastString state = null)
        {
            state      = state ?? ShareToast.State.Show;
            var toast  = new ShareToast(_topPanel.Screen.ContentManager);
            toast.Load();
            toast.SceneObject.Model.Position = new Vector2D(Static.Game.GraphicsDevice.CoordinateSystem.Width, 0);
            toast.SetTexts(line0, line1, state);
            _componentManager.Add(toast);
            await GameTimer.Wait(4000);
            _componentManager.Remove(toast, ComponentRemoveMode.DestroyOnInactive);
        }

        /// <summary>
        /// Builds a new event on each read from live session data. For example, next level
        /// experience 1500 and current experience 1200 give PointsToNextLevel 300, and Level is the
        /// next level (current level + 1). FreeCoins is 0 when UserBonusInfo is null.
        /// DoubleXpTimeToEnd turns negative once the end time has passed.
        /// </summary>
        private DoubleXpTooltipEvent DoubleXpTooltipEvent
        {
            get
            {
                return new DoubleXpTooltipEvent
                    {
                        PointsToNextLevel =
                            _gameSession.UserLevel.nextLevelExperience - _gameSession.ExperienceController.CurrentExperience,
                        Level = _gameSession.UserLevel.level + 1,
                        LevelUpBonus = _gameSession.UserLevel.nextLevelReward,
                        DailyBonus = _gameSession.DailyBonusInfo.maxAmount,
                        FreeCoins = _gameSession.UserBonusInfo != null ? _gameSession.UserBonusInfo.GetSpecialBonusValue() : 0,
                        DoubleXpTimeToEnd = _gameSession.DoubleXpEndTime - DateTime.Now,
                        IsDoubleXpOn = _doubleXpActivated
                    };
            }
        }

        /// <summary>
        /// Runs on every experience or level change, on every state refresh, and on every frame
        /// while double XP is active. Only a click passes forceUpdate true.
        /// </summary>
        private void UpdateDoubleXpTooltip(bool forceUpdate = false)
        {
            var doubleXpTooltipEvent = DoubleXpTooltipEvent;
            doubleXpTooltipEvent.ForceUpdate = forceUpdate;
            _eventAggregator.SendMessageAsync(doubleXpTooltipEvent);
        }

        /// <summary>
        /// Sends the forced content refresh first and then the init event carrying the current
        /// activation flag.
        /// </summary>
        private void ToggleDoubleXpTooltip()
        {
            UpdateDoubleXpTooltip(forceUpdate: true);
            _eventAggregator.SendMessageAsync(new DoubleXpTooltipInitEvent
            {
                IsDoubleXpActivated = _doubleXpActivated
            });
        }

        private void OnXpInfoClicked()
        {
            ToggleDoubleXpTooltip();
        }

        private void OnMenuButtonClicked()
        {
            // Uses the synchronous SendMessage, then reads whether the menu tooltip is shown and
            // passes that with the unread count to the inbox badge. Inbox is enabled unless the
            // compatibility manager disables it.
            _eventAggregator.SendMessage(new MenuTooltipEvent() { IsInboxEnabled = !_compatibilityManager.DisableInbox });
            _topPanel.UpdateInbox(_unreadMessages, _tooltipController.IsShown(TooltipType.Menu));
        }

        private void OnDoubleXpOnMaxbetIndicatorClicked()
        {
            _eventAggregator.SendMessageAsync(new DoubleXpOnMaxBetTooltipEvent());
        }

        /// <summary>
        /// Shared by the seven buttons in SubscribeButtons. It closes every tooltip in addition to
        /// each button's own handler.
        /// </summary>
        private void OnButtonClicked()
        {
            _eventAggregator.SendMessageAsync(new DisableAllTooltipsEvent());
        }

        /// <summary>
        /// Fullscreen clicks are attached here rather than in Init. UnsubscribeButtons removes
        /// exactly the same eight handlers.
        /// </summary>
        private void SubscribeButtons()
        {
            _topPanel.OptionsClick += OnButtonClicked;
            _topPanel.AboutClick += OnButtonClicked;
            _topPanel.RateUsClick += OnButtonClicked;
            _topPanel.BuyCoinsClick += OnButtonClicked;
            _topPanel.PersonalOfferClick += OnButtonClicked;
            _topPanel.InboxClick += OnButtonClicked;
            _topPanel.BuyDoubleXpClick += OnButtonClicked;
            _topPanel.FullscreenClick += TopPanel_FullscreenClick;
        }

        private void UnsubscribeButtons()
        {
            _topPanel.OptionsClick -= OnButtonClicked;
            _topPanel.AboutClick -= OnButtonClicked;
            _topPanel.RateUsClick -= OnButtonClicked;
            _topPanel.BuyCoinsClick -= OnButtonClicked;
            _topPanel.PersonalOfferClick -= OnButtonClicked;
            _topPanel.InboxClick -= OnButtonClicked;
            _topPanel.BuyDoubleXpClick -= OnButtonClicked;
            _topPanel.FullscreenClick -= TopPanel_FullscreenClick;
        }

        /// <summary>
        /// Order of steps: register as listener, initialize the panel with the session, attach
        /// click handlers, set the fullscreen layout, attach session and offer handlers, seed the
        /// balance, register tooltips, then derive the double XP and offer states. The double XP
        /// buy handler is attached only by UpdateDoubleXpState.
        /// </summary>
        protected virtual void Init()
        {
            _eventAggregator.AddListener(this);

            _topPanel.Inititalize(_gameSession);
            _topPanel.EnableLeftButtonGlowEffect(_featuresChecker.IsEnabled(FeatureType.TrButtonAnimation));

            _topPanel.OptionsClick += TopPanelOnOptionsClick;
            _topPanel.AboutClick += TopPanelOnAboutClick;
            _topPanel.RateUsClick += TopPanelOnRateUsClick;
            _topPanel.BuyCoinsClick += TopPanelOnBuyCoinsClick;
            _topPanel.PersonalOfferClick += TopPanelOnPersonalOfferClick;
            _topPanel.InboxClick += TopPanelOnInboxClick;
            _topPanel.OnDoubleXpInfoClick += OnXpInfoClicked;
            _topPanel.MenuButtonClick += OnMenuButtonClicked;
            _topPanel.DoubleXpOnMaxbetIndicatorClick += OnDoubleXpOnMaxbetIndicatorClicked;

            InitFullScreen();
            SubscribeButtons();
            
            _gameSession.CoinsChanged += GameSessionOnCoinsChanged;
            _gameSession.LevelChanged += GameSessionOnLevelChanged;
            _gameSession.ExperienceController.ExperienceChanged += OnExperienceChanged;
            _gameSession.ExperienceController.ExperienceStartChanging += OnExperienceStartChanging;
            _personalOffersService.ActiveOfferChanged += PersonalOffersService_OnActiveOfferChanged;

            // Seeding _lastCoins before any CoinsChanged arrives makes the first delta measure
            // from the real balance rather than from 0.
            _lastCoins = _gameSession.CurrentCoins;
            _topPanel.UpdateCoins(_lastCoins);

            _coinsAnimator.CoinAnimationCompleted += CoinAnimationCompleted;
            _coinsAnimator.AllCoinsAnimationsCompleted += AllCoinsAnimationsCompleted;

            InitTooltips();
            // The same feature flag also controls whether InitDoubleXpOnMaxBetTooltip registers
            // the matching tooltip.
            _topPanel.DoubleXpOnMaxBetIndicatorVisible = _featuresChecker.IsEnabled(FeatureType.DoubleXpOnMaxBetIndicator);
            UpdateDoubleXpState();
            UpdatePersonalOfferState();
        }

        private void TopPanel_FullscreenClick()
        {
            _fullscreenController.SwitchFullScreen();
        }

        /// <summary>
        /// The screen mode has changed, so the menu panel layout is picked again from the current
        /// fullscreen state.
        /// </summary>
        public void Handle(Slots.Common.Events.FullScreenSwitchEvent message)
        {
            InitFullScreen();
        }

        /// <summary>
        /// Does nothing on platforms without screen mode change. Otherwise it picks
        /// FullScreenMenuPanel_RollUp in full screen and FullScreenMenuPanel_FullScreen when
        /// windowed.
        /// </summary>
        private void InitFullScreen()
        {
            if (!_fullscreenController.IsScreenModeChangeSupported)
            {
                return;
            }

            if (_fullscreenController.IsFullScreen)
            {
                _topPanel.FullScreenMenuPanel_RollUp();
            }
            else
            {
                _topPanel.FullScreenMenuPanel_FullScreen();
            }
        }

        /// <summary>
        /// Both progress animations, for double XP off and on, are started whenever experience
        /// begins to change.
        /// </summary>
        private void OnExperienceStartChanging()
        {
            _topPanel.ProgresExperienceDoubleOffProgressAnim_On();
            _topPanel.ProgresExperienceDoubleOnProgressAnim_On();
        }

        /// <summary>
        /// The new experience value is not used. The panel redraws from the session, and the
        /// tooltip data is resent.
        /// </summary>
        private void OnExperienceChanged(double d)
        {
            _topPanel.Redraw();
            UpdateDoubleXpTooltip();
        }

        private void GameSessionOnLevelChanged(int i)
        {
            _topPanel.Redraw();
            UpdateDoubleXpTooltip();
        }

        /// <summary>
        /// With _lastCoins 1000 and coins 1600, the delta is 600, the display counts 1000 to 1600
        /// over 500 ms (f = 300 shows 1300), and completion shows 1600 exactly. A decrease or no
        /// change is shown at once. While the coin animator is running, the panel is left to it.
        /// </summary>
        private void GameSessionOnCoinsChanged(long coins)
        {
            if (_balanceAnimator != null)
            {
                // A new change cuts a running count-up short: the display jumps to _lastCoins,
                // which still holds the previous target, before the old animator is disposed.
                _topPanel.UpdateCoins(_lastCoins);
                _balanceAnimator.Dispose();
                _balanceAnimator = null;
            }
            if (!_coinsAnimator.IsAnimating)
            {
                var valueDelta = coins - _lastCoins;
                // Local copy, because _lastCoins is overwritten at the end of this method, before
                // the animation callbacks run.
                var lastSavedValue = _lastCoins;
                if (valueDelta > 0)
                {
                    _balanceAnimator = new Animator();
                    _balanceAnimator.LinearInterpolation(500, 0, valueDelta, f =>
                    {
                        var val = lastSavedValue + (long)f;
                        _topPanel.UpdateCoins(val);
                    }, () =>
                    {
                        _topPanel.UpdateCoins(coins);
                    });
                }
                else
                {
                    _topPanel.UpdateCoins(coins);
                }
                
            }
            // Updated even when the display is left to the coin animator, so
            // AllCoinsAnimationsCompleted can show the newest balance.
            _lastCoins = coins;          
        }

        protected virtual void TopPanelOnAboutClick()
        {
            // The About popup is queued rather than opened directly, at low priority with
            // Stage.IsCompleted as the predicate.
            BlockingActionQueue.Instance.AddAction(new BlockingActionCommand(() => OpenAboutPopupWrapper(),
                BlockingActionCommandType.TopPanelControllerBase_TopPanelOnAboutClick, 
                () => {return Stage.IsCompleted;}, priority: BlockingActionPriorityType.Low));
        }

        /// <summary>
        /// Passes the application version and the TRS enabled flag to the popup, then awaits its
        /// modal. A cancellation ends the flow silently.
        /// </summary>
        private async Task OpenAboutPopupWrapper()
        {
            try
            {
                AboutPopup aboutPopup = await _screenFactory.AboutPopup();
                aboutPopup.WithOptions(_deviceInfo.ApplicationVersion).WithTrs(_totalRewardController.IsEnabled);

                await Stage.Screen.ShowModal<Unit>(aboutPopup);
            }
            catch (OperationCanceledException) {}
        }

        protected virtual void TopPanelOnInboxClick()
        {
            // Sends the inbox event asynchronously and does not wait for the inbox to open.
            _eventAggregator.SendMessageAsync<InboxShowEvent>();
        }

        protected virtual void TopPanelOnOptionsClick()
        {
            // Settings are queued like the other popups and do not open directly on the click.
            BlockingActionQueue.Instance.AddAction(new BlockingActionCommand(() => TopPanelOnOptionsClickInternal(),
                BlockingActionCommandType.TopPanelControllerBase_TopPanelOnOptionsClick,
                () => { return Stage.IsCompleted;}, priority: BlockingActionPriorityType.Low));
        }

        /// <summary>
        /// Only the Facebook connect, account restore and logout results go to OnRelogin. Any other
        /// settings result is ignored.
        /// </summary>
        private async Task TopPanelOnOptionsClickInternal()
        {
            try
            {
                SettingsStageResult result = await Stage.ShowSubStage<SettingsSubStageParams, SettingsStageResult>(_stageFactory.SettingsSubStage(), 
                    new SettingsSubStageParams(SettingsSubStageType.Settings));

                switch (result.Result)
                {
                    case SettingsPopupResultType.ConnectToFacebook:
                    case SettingsPopupResultType.AccountRestore:
                    case SettingsPopupResultType.Logout:
                        OnRelogin(result.Result);
                        break;
                }
            }
            catch (OperationCanceledException) {}
        }

        protected virtual void TopPanelOnBuyCoinsClick()
        {
            // Each click creates a writer with a new transaction funnel id. Its buy-action event
            // uses BottomPanel as the source, and the same id is passed to the purchase, so later
            // payment events share it.
            var esWriter = _esWritersFactory.CreatePaymentsWriterWithNewTranFunnelId();
            esWriter.PostUserBuyActionEvent(BuyActionSource.BottomPanel, _deviceInfo, ApplicationState);
            BuyCoins(esWriter.TranFunnelId, TransactionSource.ClassicRoom);
        }

        protected virtual void TopPanelOnPersonalOfferClick()
        {
            ShowPersonalOffer();
        }

        /// <summary>
        /// This handler is attached only while double XP is Off. If the user's purchases need
        /// restoring, it sets _isNeedShowBuyDoubleXp and awaits Restore under a global overlay. The
        /// purchase is reopened later only by the PurchaseRestoredEvent handler after a coins
        /// restore. Otherwise the purchase is queued at once.
        /// </summary>
        protected virtual async void TopPanelOnBuyDoubleXpClick()
        {
            var userDbId = _gameSession.SessionInfo.userDbId;
            if (_paymentFacade.IsNeedRestore(userDbId))
            {
                _isNeedShowBuyDoubleXp = true;

                using (Static.OverlayManager.ShowGlobalOverlay())
                {
                    await _paymentFacade.Restore(userDbId);
                }
            }
            else
            {
                BuyDoubleXp();
            }
        }

        protected virtual void TopPanelOnRateUsClick()
        {
            ApplicationMarketplace.OpenRatePage();
        }

        /// <summary>
        /// Receives whichever of the three relogin results the settings sub stage returned, despite
        /// the parameter name.
        /// </summary>
        protected abstract void OnRelogin(SettingsPopupResultType logout);

        /// <summary>
        /// Hides the panel first, which removes it from the component manager, then stops
        /// listening, detaches handlers, stops balance and coin animations, clears tooltips and
        /// cancels the token. The panel itself is disposed only in Dispose.
        /// </summary>
        public virtual void Unload()
        {
            IsPanelVisible = false;
            _eventAggregator.RemoveListener(this);

            _topPanel.OptionsClick -= TopPanelOnOptionsClick;
            _topPanel.AboutClick -= TopPanelOnAboutClick;
            _topPanel.RateUsClick -= TopPanelOnRateUsClick;
            _topPanel.BuyCoinsClick -= TopPanelOnBuyCoinsClick;
            _topPanel.PersonalOfferClick -= TopPanelOnPersonalOfferClick;
            _topPanel.InboxClick -= TopPanelOnInboxClick;
            // Removing a handler that is not attached does nothing in C#, which is the case here
            // whenever double XP was not Off.
            _topPanel.BuyDoubleXpClick -= TopPanelOnBuyDoubleXpClick;
            _topPanel.OnDoubleXpInfoClick -= OnXpInfoClicked;
            _topPanel.DoubleXpOnMaxbetIndicatorClick -= OnDoubleXpOnMaxbetIndicatorClicked;
            UnsubscribeButtons();

            _gameSession.CoinsChanged -= GameSessionOnCoinsChanged;
            _gameSession.LevelChanged -= GameSessionOnLevelChanged;
            _gameSession.ExperienceController.ExperienceChanged -= OnExperienceChanged;
            _gameSession.ExperienceController.ExperienceStartChanging -= OnExperienceStartChanging;
            if (_balanceAnimator != null)
            {
                _balanceAnimator.Dispose();
                _balanceAnimator = null;
            }
            _coinsAnimator.CoinAnimationCompleted -= CoinAnimationCompleted;
            _coinsAnimator.AllCoinsAnimationsCompleted -= AllCoinsAnimationsCompleted;
            _personalOffersService.ActiveOfferChanged -= PersonalOffersService_OnActiveOfferChanged;
            _coinsAnimator.CancelAnimation();
            _tooltipController.Clear();
            CancellationTokenSource.Cancel();
        }

        /// <summary>
        /// Payment pages are awaited under a global overlay before the balance is recorded. Coins
        /// are credited only if the result has a positive amount and the session balance is
        /// unchanged. For example, balance 5000 before and still 5000 after a 10000 purchase adds
        /// 10000 and raises BoughtCoins. If the balance already moved during the purchase, nothing
        /// is added here.
        /// </summary>
        private async Task BuyCoinsInternal(ulong? tranFunnelId, TransactionSource transactionSource = TransactionSource.ClassicRoom)
        {
            using (Static.OverlayManager.ShowGlobalOverlay())
            {
                await _paymentPagesManager.WaitAsync();
            }

            var prevBalance = _gameSession.CurrentCoins;

            BuyCoinsSubStageResult result =
                        await Stage.ShowSubStage<BuyCoinsStageParams, BuyCoinsSubStageResult>(
                            _stageFactory.BuyCoinsSubStage(transactionSource), new BuyCoinsStageParams(_gameSession.UserInfo, tranFunnelId));

            if (result.Amount > 0 && prevBalance == _gameSession.CurrentCoins)
            {
                await BoughtCoins(result.Amount, result.GoldenRoomRequested);

                await _applicationEventsAggregator.RaiseEvent(ApplicationEventType.BoughtCoins);
            }
        }

        /// <summary>
        /// Fire and forget: it queues BuyCoinsInternal and waits until the queue reports a
        /// completion status of any kind, then raises ClosePaymentPage. If the completion callback
        /// never runs, ClosePaymentPage is not raised.
        /// </summary>
        public async void BuyCoins(ulong? tranFunnelId, TransactionSource transactionSource = TransactionSource.ClassicRoom)
        {
            var completionSource = new TaskCompletionSource<bool>();

            Action<CompletedStatus> completionHandler = status =>
            {
                completionSource.TrySetResult(true);
            };
            
            BlockingActionQueue.Instance.AddAction(new BlockingActionCommand(() => BuyCoinsInternal(tranFunnelId, transactionSource),
                    BlockingActionCommandType.TopPanelControllerBase_BuyCoins, () => { return Stage.IsCompleted; }, BlockingActionPriorityType.Low)
                    {Result = completionHandler});

            await completionSource.Task;

            await _applicationEventsAggregator.RaiseEvent(ApplicationEventType.ClosePaymentPage);
        }

        /// <summary>
        /// The base version adds the amount to the session and may switch to the golden room. It
        /// returns an already completed task, so overrides may do asynchronous work instead.
        /// </summary>
        protected virtual Task BoughtCoins(long amount, bool goldenRoomRequested)
        {
            _gameSession.AddToCoins(amount);
            if (goldenRoomRequested)
            {
                GoToGoldenRoom();
            }
            return Task.FromResult<object>(null);
        }

        /// <summary>
        /// Empty in the base class. It runs after a coins or double XP purchase whose result asks
        /// for the golden room.
        /// </summary>
        protected virtual void GoToGoldenRoom() { }

        /// <summary>
        /// Click entry point. It shows the service's active game offer with LobbyOffer as the
        /// buy-action source.
        /// </summary>
        private async void ShowPersonalOffer()
        {
            await ShowPersonalOffer(_personalOffersService.ActiveGameOffer, BuyActionSource.LobbyOffer);
        }

        /// <summary>
        /// Queues the offer and completes once the queue reports a completion status for it,
        /// whatever that status is.
        /// </summary>
        private async Task ShowPersonalOffer(GameOffer gameOffer, BuyActionSource buyActionSource)
        {
            var personalOfferCompletionSource = new TaskCompletionSource<bool>();

            Action<CompletedStatus> completionHandler = status =>
            {
                personalOfferCompletionSource.TrySetResult(true);
            };

            BlockingActionQueue.Instance.AddAction(new BlockingActionCommand(() => ShowPersonalOfferWrapper(gameOffer, buyActionSource),
                BlockingActionCommandType.TopPanelControllerBase_ShowPersonalOfferWrapper,
                () => { return Stage.IsCompleted; }, priority: BlockingActionPriorityType.Low)
                {Result = completionHandler });

            await personalOfferCompletionSource.Task;
        }

        private async Task ShowPersonalOfferWrapper(GameOffer gameOffer, BuyActionSource buyActionSource)
        {
            // Returns without posting any event when there is no offer or the panel is hidden.
            if (gameOffer == null || !IsPanelVisible) return;

            var esWriter = _esWritersFactory.CreatePaymentsWriterWithNewTranFunnelId();
            esWriter.PostUserBuyActionEvent(buyActionSource, _deviceInfo, ApplicationState);

            // Stored in a field while shown, so PersonalOffersService_OnActiveOfferChanged can
            // push a changed offer into the open sub stage. The field is disposed and cleared
            // after the result is handled.
            _activePersonalOfferSubStage = _stageFactory.PersonalOfferSubStage(esWriter.TranFunnelId);
            _activePersonalOfferSubStage.SetOffer(gameOffer);

            BuyCoinsSubStageResult result = await Stage.ShowSubStage<StageParamsBase, BuyCoinsSubStageResult>(_activePersonalOfferSubStage, StageParamsBase.Empty);

            if (result.Amount > 0)
            {
                await BoughtCoins(result.Amount, result.GoldenRoomRequested);
            }

            _activePersonalOfferSubStage.Dispose();
            _activePersonalOfferSubStage = null;
        }

        /// <summary>
        /// Public entry point also used after a purchase restore. The actual purchase runs later
        /// from the queue.
        /// </summary>
        public void BuyDoubleXp()
        {
            BlockingActionQueue.Instance.AddAction(new BlockingActionCommand(() => BuyDoubleXpInternal(),
                BlockingActionCommandType.TopPanelControllerBase_BuyDoubleXp,
                () => { return Stage.IsCompleted; }, priority: BlockingActionPriorityType.Low));
        }

        private async Task BuyDoubleXpInternal()
        {
            // Nothing is shown while the session marks double XP as free.
            if (_gameSession.DoubleXpFree) return;

            var esWriter = _esWritersFactory.CreatePaymentsWriterWithNewTranFunnelId();
            esWriter.PostUserBuyActionEvent(BuyActionSource.ShopXpDoubling, _deviceInfo, ApplicationState);

            try
            {
                BuyDoubleXpSubStageResult result = await Stage.ShowSubStage<StageParamsBase, BuyDoubleXpSubStageResult>(
                    _stageFactory.BuyDoubleXpSubStage(esWriter.TranFunnelId), StageParamsBase.Empty);

                // A successful purchase refreshes user info under a global overlay through
                // CallAndRepeatWhileFails with the shared token. The golden room check below runs
                // whether or not the purchase succeeded.
                if (result.Succeed)
                {
                    using (Static.OverlayManager.ShowGlobalOverlay())
                    {
                        await _requestFacade.CallAndRepeatWhileFails(() => _lobbyService.GetUserInfoAsync(), Stage.Screen,
                            CancellationTokenSource.Token, reportError: true, useParametersLog: true);
                    }
                }

                if (result.GoldenRoomRequested)
                {
                    GoToGoldenRoom();
                }
            }
            catch (OperationCanceledException) { }
        }

        /// <summary>
        /// Fresh user info can change both the XPMultiplier status and the personal offer end time,
        /// so both states are derived again.
        /// </summary>
        public void Handle(UserInfoLoadedEvent message)
        {
            UpdateDoubleXpState();
            UpdatePersonalOfferState();
        }

        /// <summary>
        /// Called each frame. Payment pages update first. An active sale refreshes its countdown
        /// until the end time passes, then clears the flag and hides the sale once. Active double
        /// XP resends tooltip data every frame until it ends.
        /// </summary>
        public void Update(GameTime time)
        {
            _paymentPagesManager.Update(time);

            if (_saleActivated)
            {
                if (_gameSession.PersonalOfferEndTime > DateTime.Now)
                {
                    _topPanel.UpdateSaleTime();
                }
                else
                {
                    _saleActivated = false;
                    _topPanel.UpdatePersonalOfferState(false);
                }
            }

            if (_doubleXpActivated)
            {
                if (_gameSession.DoubleXpEndTime > DateTime.Now)
                {
                    UpdateDoubleXpTooltip();
                }
                else
                {
                    // The flag is cleared before queueing, so the ended popup is queued only once
                    // for each activation.
                    _doubleXpActivated = false;
                    BlockingActionQueue.Instance.AddAction(new BlockingActionCommand(() => ShowXpEnded(),
                        BlockingActionCommandType.TopPanelControllerBase_Update_GameTime,
                        () => { return Stage.IsCompleted; }, priority: BlockingActionPriorityType.Low));
                }
            }
        }

        /// <summary>
        /// Free double XP ends with the flag cleared and a toast that is not awaited. Paid double
        /// XP ends with a modal popup. In both cases user info is then refreshed with the shared
        /// token.
        /// </summary>
        private async Task ShowXpEnded()
        {
            try
            {
                if (_gameSession.DoubleXpFree)
                {
                    _gameSession.DoubleXpFree = false;
                    ShowToast("Free Double XP", "has ended", ShareToast.State.End);
                }
                else
                {
                    DoubleXpEndPopup popup = await _screenFactory.DoubleXpEndPopup();
                    await Stage.Screen.ShowModal<Unit>(popup);
                }

                await _requestFacade.CallAndRepeatWhileFails(() => _lobbyService.GetUserInfoAsync(), Stage.Screen,
                    CancellationTokenSource.Token, reportError: true, useParametersLog: true);
            }
            catch (OperationCanceledException) { }
        }

        /// <summary>
        /// Order matters here: the controller gets the widget and session flags, the balance is
        /// awaited, and only then is the widget shown.
        /// </summary>
        public async Task InitDepositBox(bool isNewSession, bool isLobbyStage)
        {
            _depositBoxController.Initialize(_topPanel.DepositBoxWidget, isNewSession, isLobbyStage);
            await _depositBoxController.UpdateBalance();
            _depositBoxController.ShowWidget();
        }

        public virtual void InitJackpotPanel(int gameSubTypeId)
        {
            // Hands the panel and the game sub type id to the jackpot controller.
            _jackpotTopPanelController.Initialize(_topPanel, gameSubTypeId);
        }

        /// <summary>
        /// The buy handler is detached first, so repeated calls never attach it twice. It is
        /// reattached only for status Off. On shows the animated indicator with no buy click. Any
        /// other status hides it. When the user has no XPMultiplier feature, nothing else changes
        /// and the handler stays detached.
        /// </summary>
        private void UpdateDoubleXpState()
        {
            _topPanel.BuyDoubleXpClick -= TopPanelOnBuyDoubleXpClick;
            var multiplierInfo = _gameSession.UserInfo.GetFeature<XPMultiplier>();
            if (multiplierInfo != null)
            {
                switch (multiplierInfo.Status)
                {
                    case FeatureStatus.Off:
                        _doubleXpActivated = false;
                        _topPanel.UpdateDoubleXpState(show: true, isAnimationActive: false);
                        _topPanel.BuyDoubleXpClick += TopPanelOnBuyDoubleXpClick;
                        break;
                    case FeatureStatus.On:
                        _doubleXpActivated = true;
                        _topPanel.UpdateDoubleXpState(show: true, isAnimationActive: true);
                        break;
                    default:
                        _doubleXpActivated = false;
                        _topPanel.UpdateDoubleXpState(show: false, isAnimationActive: false);
                        break;
                }
                UpdateDoubleXpTooltip();
            }
        }

        private void UpdatePersonalOfferState()
        {
            // Compares the session end time with local DateTime.Now, the same clock that Update
            // uses to expire the sale.
            _saleActivated = _gameSession.PersonalOfferEndTime > DateTime.Now;
            _topPanel.UpdatePersonalOfferState(_saleActivated);
        }

        /// <summary>
        /// Each of the four product types listed here gets its own restore-failure analytics event,
        /// and other types get none. The four listed errors are also reported as a payment restore
        /// error with the full payment info string.
        /// </summary>
        public void Handle(PurchaseRestoreFailedEvent message)
        {
            switch (message.PaymentInfo.ProductType)
            {
                case ProductType.Coins:
                    Slots.Common.Analytics.Analytics.Instance.BuyCoinsRestoreFailed(message.PaymentInfo.Error);
                    break;
                case ProductType.DoubleXp:
                    Slots.Common.Analytics.Analytics.Instance.BuyDoubleXpRestoreFailed(message.PaymentInfo.Error);
                    break;
                case ProductType.PersonalOffer:
                    Slots.Common.Analytics.Analytics.Instance.BuyPersonalOfferRestoreFailed(message.PaymentInfo.Error);
                    break;
                case ProductType.ReplayBonusGame:
                    Slots.Common.Analytics.Analytics.Instance.BuyReplayBonusGameRestoreFailed(message.PaymentInfo.Error);
                    break;
            }
            if (
                message.PaymentInfo.Error == PaymentError.ReceiptSendingFailed ||
                message.PaymentInfo.Error == PaymentError.InvalidTransaction ||
                message.PaymentInfo.Error == PaymentError.SendReceiptFailure ||
                message.PaymentInfo.Error == PaymentError.GameResultsSendingFailed)
            {
                Slots.Common.Analytics.Analytics.Instance.PaymentRestoreError(message.PaymentInfo.ToString());
            }
        }

        /// <summary>
        /// Does nothing by default. A subclass can override it, and it receives a game sub type id.
        /// </summary>
        protected virtual void PurchaseRestoredUnlockMachine(int gameSubTypeId)
        {

        }

        /// <summary>
        /// Steps in order: restore analytics, with any exception swallowed; then the user check;
        /// then the queued restored popup and the marshalled bonus events; then crediting coins and
        /// resuming a pending double XP buy; and finally a user info refresh.
        /// </summary>
        public async void Handle(PurchaseRestoredEvent message)
        {
            try
            {
                switch (message.PaymentInfo.ProductType)
                {
                    case ProductType.Coins:
                        // The cost is sent both as an invariant-culture string and rounded to int,
                        // so 4.99 becomes "4.99" and 5.
                        Slots.Common.Analytics.Analytics.Instance.BuyCoinsRestoredOk(
                            message.Cost.cost.ToString(CultureInfo.InvariantCulture),
                            (int)Math.Round(message.Cost.cost));
                        break;
                    case ProductType.DoubleXp:
                        Slots.Common.Analytics.Analytics.Instance.BuyDoubleXpRestoredOk(
                            message.Cost.cost.ToString(CultureInfo.InvariantCulture),
                            (int) Math.Round(message.Cost.cost));
                        break;
                    case ProductType.PersonalOffer:
                        Slots.Common.Analytics.Analytics.Instance.BuyPersonalOfferRestoredOk(
                            message.Cost.cost.ToString(CultureInfo.InvariantCulture), 
                            (int)Math.Round(message.Cost.cost));
                        break;
                    case ProductType.ReplayBonusGame:
                        Slots.Common.Analytics.Analytics.Instance.BuyReplayBonusGameRestoredOk(
                            message.Cost.cost.ToString(CultureInfo.InvariantCulture), 
                            (int)Math.Round(message.Cost.cost));
                        break;
                    case ProductType.UnlockMachine:
                        // When the cost is not an UnlockMachineCurrencyInfo, the machine name is
                        // reported as an empty string.
                        var unlockMachineInfo = message.Cost as UnlockMachineCurrencyInfo;
                        Slots.Common.Analytics.Analytics.Instance.BuyMachineRestoredOk(unlockMachineInfo != null ? unlockMachineInfo.machineName : "", (int)Math.Round(message.Cost.cost));
                        break;
                }
            }
            catch (Exception)
            {
            }

            // A purchase restored for a different user id is not credited here. The id is stored
            // once, with no duplicates, in user settings, shown when the lobby runs next.
            if (message.PaymentInfo.UserDbId != _gameSession.SessionInfo.userDbId) //package restored from previous user
            {
                var userDbIds = _userSettings.ShowPurchaseRestoreUserDbIds;
                if (!userDbIds.Contains(message.PaymentInfo.UserDbId))
                {
                    userDbIds.Add(message.PaymentInfo.UserDbId);
                    _userSettings.ShowPurchaseRestoreUserDbIds = userDbIds;
                }
                return;
            }

            try
            {
                // The popup is only queued. The handler continues right away to credit coins
                // without waiting for the popup.
                BlockingActionQueue.Instance.AddAction(new BlockingActionCommand(async () =>
                {
                    GenericPopup popup = await _screenFactory.PurchaseRestoredPopup();
                    await Stage.Screen.ShowModal<bool>(popup);
                },
                BlockingActionCommandType.TopPanelControllerBase_Handle_PurchaseRestoredEvent,
                () => { return Stage.IsCompleted; }, priority: BlockingActionPriorityType.Low));

                switch (message.PaymentInfo.ProductType)
                {
                    case ProductType.SpecialBonus:
                        // These product types notify their features through
                        // Static.Game.MarshalAsync rather than sending the message directly from
                        // this handler.
                        Static.Game.MarshalAsync(() => _eventAggregator.SendMessageAsync(new CollectSBRRespinEvent()));
                        break;
                    case ProductType.DoS:
                        Static.Game.MarshalAsync(() => _eventAggregator.SendMessageAsync(new DosPurchaseRestoreEvent()));
                        break;
                }
            }
            catch (OperationCanceledException) { }

            if (message.Cost is CoinsCurrencyInfo)
            {
                // Credits quantityWithDiscount, and the explicit cast to long drops any fractional
                // part. Crediting goes through BoughtCoins with no golden room request.
                var amount = (long)((CoinsCurrencyInfo)message.Cost).quantityWithDiscount;
                await BoughtCoins(amount, false);

                // A double XP purchase that was waiting for this restore resumes only after a
                // coins restore. Other product types leave the flag set.
                if (_isNeedShowBuyDoubleXp)
                {
                    _isNeedShowBuyDoubleXp = false;
                    BuyDoubleXp();
                }
            }

            try
            {
                await _requestFacade.CallAndRepeatWhileFails(() => _lobbyService.GetUserInfoAsync(), Stage.Screen,
                    CancellationTokenSource.Token, reportError: true, useParametersLog: true);
            }
            catch (OperationCanceledException) { }
        }

        /// <summary>
        /// Fire and forget: each resume reloads personal offers, and any exception from Reload is
        /// not observed by the caller.
        /// </summary>
        public async void Handle(GameResumedEvent message)
        {
            await _personalOffersService.Reload();
        }

        /// <summary>
        /// The count is cached so the badge can be redrawn later when the menu tooltip state
        /// changes.
        /// </summary>
        void IListener<InboxUnreadMessagesEvent>.Handle(InboxUnreadMessagesEvent message)
        {
            _unreadMessages = message.Count;
            _topPanel.UpdateInbox(_unreadMessages, _tooltipController.IsShown(TooltipType.Menu));
        }

        /// <summary>
        /// The sale flag follows whether an offer exists. An open offer sub stage is given the new
        /// offer. When ShowPopup is set, the returned task completes once the queued offer
        /// finishes. Otherwise the task is already complete.
        /// </summary>
        private Task PersonalOffersService_OnActiveOfferChanged(ActiveOfferChangedEvent message)
        {
            _saleActivated = message.GameOffer != null;
            _topPanel.UpdatePersonalOfferState(_saleActivated);
            if (_activePersonalOfferSubStage != null)
            {
                _activePersonalOfferSubStage.RefreshOffer(message.GameOffer);
            }
            if (message.ShowPopup)
            {
                return ShowPersonalOffer(message.GameOffer, BuyActionSource.AutoPopup);
            }
            return TaskHelpers.CompletedTask;
        }

        /// <summary>
        /// A slot shows the balance it names while its win is still being counted out.
        /// </summary>
        public void Handle(UserStatusMessage message)
        {
            _topPanel.UpdateCoins(message.Balance);
        }

        /// <summary>
        /// After the coin animator finishes, the display jumps to _lastCoins, the newest balance
        /// from CoinsChanged.
        /// </summary>
        private void AllCoinsAnimationsCompleted()
        {
            _topPanel.UpdateCoins(_lastCoins);
        }

        /// <summary>
        /// Each coin animation step shows its balance with a 50 ms blink. The handler is async
        /// void, so the animator does not wait for it.
        /// </summary>
        private async void CoinAnimationCompleted(long balanceToDisplay)
        {
            _topPanel.StartBlink();
            _topPanel.UpdateCoins(balanceToDisplay);
            await GameTimer.Wait(50);
            _topPanel.StopBlink();
        }

        private void InitDepositBoxInitialTooltip()
        {
            // The deposit box tooltip is registered only when the deposit box feature is
            // available.
            if (!_depositBoxController.IsFeatureAvailable) return;

            _tooltipController.Add(TooltipType.DepositBoxInitial, _topPanel.DepositBoxInitialTooltip, _topPanel.Root, null);
        }

        private void InitMenuTooltip()
        {
            // The menu tooltip is tied to the fullscreen menu button where screen mode change is
            // supported, and to the plain menu button elsewhere.
            if (_fullscreenController.IsScreenModeChangeSupported)
            {
                _tooltipController.Add(TooltipType.Menu, _topPanel.Menu, _topPanel.Root,
                             new List<Evtero.Scene.SceneObject> { _topPanel.FullScreenMenuPanelMenuButton });
            }
            else
            {
                _tooltipController.Add(TooltipType.Menu, _topPanel.Menu, _topPanel.Root,
                                 new List<Evtero.Scene.SceneObject> { _topPanel.MenuButton });
            }
        }

        private void InitDoubleXpTooltip()
        {
            _tooltipController.Add(TooltipType.DoubleXpInfo, _topPanel.DoubleXpTooltip, _topPanel.Root, null);
        }

        private void InitDoubleXpOnMaxBetTooltip()
        {
            if (_featuresChecker.IsEnabled(FeatureType.DoubleXpOnMaxBetIndicator))
                _tooltipController.Add(TooltipType.DoubleXpOnMaxBet, _topPanel.DoubleXpOnMaxBetTooltip, _topPanel.Root, null);
        }

        /// <summary>
        /// Called once from Init, after the panel is initialized and before the double XP state
        /// sends its first tooltip event.
        /// </summary>
        private void InitTooltips()
        {
            InitDepositBoxInitialTooltip();
            InitMenuTooltip();
            InitDoubleXpTooltip();
            InitDoubleXpOnMaxBetTooltip();
        }

        /// <summary>
        /// Disposes the panel and the jackpot controller and stops listening. Click, session and
        /// animator handlers are detached only by Unload.
        /// </summary>
        public void Dispose()
        {
            _topPanel.DisposeIfNotNull();
            _jackpotTopPanelController.DisposeIfNotNull();
            _eventAggregator.RemoveListener(this);
        }

        /// <summary>
        /// Whenever a tooltip is closed, the inbox badge is redrawn with the current menu tooltip
        /// state.
        /// </summary>
        public void Handle(TooltipDisabledEvent message)
        {
            _topPanel.UpdateInbox(_unreadMessages, _tooltipController.IsShown(TooltipType.Menu));
        }

        public void Handle(BetInfoChanged message)
        {
            // Max-bet state needs both max bet and max lines. A sequence of max, max, not max, max
            // turns the indicator pink, pink, gray, pink and sends the tooltip on the first and
            // fourth events only.
            var isMaxBetState = message.IsMaxBet && message.IsMaxLines;
            if (isMaxBetState)
            {
                _topPanel.DoubleXpOnMaxBetIndicator_MaxBetRushPink();
                if (!_lastIsMaxBetState)
                {
                    _eventAggregator.SendMessage(new DoubleXpOnMaxBetTooltipEvent());
                }
            }
            else
            {
                _topPanel.DoubleXpOnMaxBetIndicator_MaxBetRushGray();
            }

            _lastIsMaxBetState = isMaxBetState;
        }

        public void Handle(DepositBoxOnTheWayEvent message)
        {
            // The deposit box notice is queued at low priority like the other popups.
            BlockingActionQueue.Instance.AddAction(new BlockingActionCommand(() => ShowDepositBoxOnTheWay(),
                BlockingActionCommandType.DepositBox_OnTheWay,
                () => { return Stage.IsCompleted; }, priority: BlockingActionPriorityType.Low));
        }

        /// <summary>
        /// Waits for the popup to close. Its bool result is not used, and no cancellation is caught
        /// here.
        /// </summary>
        private async Task ShowDepositBoxOnTheWay()
        {
            GenericPopup popup = await _screenFactory.FeatureOnTheWay();

            await Stage.Screen.ShowModal<bool>(popup);
        }
    }
}
