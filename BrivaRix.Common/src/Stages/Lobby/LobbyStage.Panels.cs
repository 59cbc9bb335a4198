/*
 * Connects the lobby stage to its shared top and bottom panels through two nested controllers.
 * TopPanelController builds on TopPanelControllerBase and gets the stage through AttachView, which
 * its back-click and relogin handlers need. It switches the top panel between its Lobby and Plugin
 * states and turns settings popup results into relogins on the stage. BottomPanelController is
 * bound by Attach, which forwards the panel's button events to the stage's internal handlers and
 * keeps the gift indicator in step with the gift manager. Unload undoes that wiring, and Dispose
 * runs the same Unload. Both controllers reach private LobbyStage members, which nesting allows.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using BrivaRix.Common.Managers;
using BrivaRix.Common.Managers.DepositBox;
using BrivaRix.Common.Managers.Gifts;
using BrivaRix.Common.Managers.Jackpot;
using BrivaRix.Common.Managers.Payments;
using BrivaRix.Common.Managers.TotalRewardSocial;
using BrivaRix.Common.Screens;
using BrivaRix.Common.Screens.Panels;
using BrivaRix.Common.Screens.Popups;
using BrivaRix.Common.Stages.Panels;
using Evtero;
using Slots.Common;
using Slots.Common.Authentication.Flow;
using Slots.Common.Analytics.EventStreaming;
using Slots.Common.Analytics.EventStreaming.Enums;
using Slots.Common.DeviceInfo;
using Slots.Common.Lobby;
using Slots.Common.Payments;

namespace BrivaRix.Common.Stages.Lobby
{
    public partial class LobbyStage
    {
        /// <summary>
        /// The lobby's top panel: the shared buttons of the base, the loyalty status icon, and a back
        /// button that leaves the room the lobby shows.
        /// </summary>
        public class TopPanelController : TopPanelControllerBase, ILobbyTopPanelController
        {
            /// <summary>
            /// Set only by AttachView; Stage, OnBackClick and OnRelogin all read it, so AttachView
            /// must run before the panel can raise those calls.
            /// </summary>
            private LobbyStage _lobbyStage;

            /// <summary>
            /// Gives the base the attached lobby stage, or null until AttachView has run.
            /// </summary>
            protected override StageBase Stage
            {
                get { return _lobbyStage; }
            }

            /// <summary>
            /// The lobby's top panel reports ApplicationState.Active in every case.
            /// </summary>
            protected override ApplicationState ApplicationState
            {
                get { return ApplicationState.Active; }
            }

            /// <summary>
            /// Every argument is handed to the base unchanged. The component manager is the
            /// exception: it is read from Static.Game.ComponentManager, not taken as a parameter.
            /// </summary>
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

            public void AttachView(LobbyStage lobbyStage)
            {
                _lobbyStage = lobbyStage;
            }

            /// <summary>
            /// After the base setup the panel is unhidden and accepts input, starts in the Lobby
            /// state and listens for the back button; Unload removes that subscription.
            /// </summary>
            protected override void Init()
            {
                base.Init();

                _topPanel.Screen.SceneObject.Hidden = false;
                _topPanel.Screen.SceneObject.BlockEvents = false;
                _topPanel.SwitchToState(TopPanel.State.Lobby);
                _topPanel.BackClick += OnBackClick;
            }

            public void ShowTrButton()
            {
                // With total reward off, nothing subscribes and the status icon is left untouched.
                if (!_totalRewardController.IsEnabled)
                {
                    return;
                }
                // Removing before adding keeps exactly one subscription when ShowTrButton is
                // called repeatedly; two calls still leave one handler.
                _totalRewardController.StatusUpdate -= ChangeTrsStatusIcon;
                _totalRewardController.StatusUpdate += ChangeTrsStatusIcon;
                // Sets the icon from the current status at once, so it is right before any
                // StatusUpdate is raised.
                ChangeTrsStatusIcon(_totalRewardController.CurrentStatus);
            }

            public void ChangeTrsStatusIcon(TrsStatusType? currentStatus)
            {
                // A null status is passed to the panel as it is.
                _topPanel.SetTrsStatus(currentStatus);
            }

            /// <summary>
            /// Shown while a room other than the lobby is open; a tap leaves the room.
            /// </summary>
            public void ShowBackButton()
            {
                // OnBackClick switches the panel back to the Lobby state after leaving the room.
                _topPanel.SwitchToState(TopPanel.State.Plugin);
            }

            public override void Unload()
            {
                // Both subscriptions are removed before the base unloads; removing a handler that
                // ShowTrButton never added does nothing.
                _topPanel.BackClick -= OnBackClick;
                _totalRewardController.StatusUpdate -= ChangeTrsStatusIcon;
                base.Unload();
            }

            private void OnBackClick()
            {
                // The lobby screen leaves the room first, then the panel returns to the Lobby
                // state that Init set up.
                _lobbyStage.LobbyScreen.ExitFromRoom();
                _topPanel.SwitchToState(TopPanel.State.Lobby);
            }

            /// <summary>
            /// Each settings result maps to one relogin path: ConnectToFacebook goes to the social
            /// network, Logout asks for confirmation first, and AccountRestore reloads standalone
            /// targeting the lobby. Any other value does nothing.
            /// </summary>
            protected override async void OnRelogin(SettingsPopupResultType logout)
            {
                switch (logout)
                {
                    case SettingsPopupResultType.ConnectToFacebook:
                        await _lobbyStage.ReloginInSocialNetworkMode();
                        break;
                    case SettingsPopupResultType.Logout:
                        // Cancellation while the logout popup is created or shown is swallowed,
                        // and the player stays logged in; only this branch catches it.
                        try
                        {
                            var popup = await _screenFactory.LogoutPopup();
                            var result = await _lobbyStage.Screen.ShowModal(popup);
                            // Only an explicit Logout choice in the popup starts the standalone
                            // relogin; any other result keeps the session.
                            if (result == LogoutPopupResult.Logout)
                            {
                                await _lobbyStage.ReloginInStandaloneMode();
                            }
                        }
                        catch (OperationCanceledException)
                        {
                        }
                        break;
                    case SettingsPopupResultType.AccountRestore:
                        await _lobbyStage.ReloginInStandaloneMode(ReloginTarget.Lobby);
                        break;
                }
            }
        }

        /// <summary>
        /// The lobby's bottom panel: gifts, friends, super bonus and the social connect button go to
        /// the lobby stage; the bonus button itself belongs to LobbyBonusController.
        /// </summary>
        public class BottomPanelController : IBottomPanelController
        {
            private readonly IBottomPanel _bottomPanel;
            /// <summary>
            /// Null before Attach and again after Unload; Unload uses the null as its
            /// already-unloaded signal.
            /// </summary>
            private LobbyStage _lobbyStage;
            /// <summary>
            /// Holds the last value given to IsPanelVisible, which the getter returns.
            /// </summary>
            private bool _isPanelVisible;

            public BottomPanelController(IBottomPanel bottomPanel)
            {
                _bottomPanel = bottomPanel;
            }

            /// <summary>
            /// Hiding and blocking input always change together. Contains is checked first, so the
            /// scene object is never added twice or removed when absent; for example, setting true
            /// twice adds it once. The setter reads _lobbyStage, so it needs Attach to have run.
            /// </summary>
            public bool IsPanelVisible
            {
                get { return _isPanelVisible; }
                set
                {
                    _isPanelVisible = value;
                    var sceneObject = _bottomPanel.Screen.SceneObject;
                    sceneObject.Hidden = !value;
                    sceneObject.BlockEvents = !value;
                    var componentManager = _lobbyStage._componentManager;
                    if (value && !componentManager.Contains(sceneObject))
                    {
                        componentManager.Add(sceneObject);
                    }
                    else if (!value && componentManager.Contains(sceneObject))
                    {
                        componentManager.Remove(sceneObject);
                    }
                }
            }

            /// <summary>
            /// Binds the controller to the stage and must run before IsPanelVisible or
            /// UpdateGiftCounter, both of which go through _lobbyStage.
            /// </summary>
            public void Attach(LobbyStage lobbyStage)
            {
                _lobbyStage = lobbyStage;
                _bottomPanel.Initialize();
                // The right button is set from whether the session is authenticated and from the
                // coins offered for connecting Facebook.
                _bottomPanel.SetRightButton(lobbyStage._gameSession.AuthenticationState == AuthenticationState.Authenticated,
                    lobbyStage._gameSession.FacebookRewardCoins);
                _bottomPanel.GiftsClick += lobbyStage.BottomPanelOnGiftsClick;
                _bottomPanel.OpenFriendsClick += lobbyStage.OpenFriendsClick;
                _bottomPanel.PlaySuperBonusClick += lobbyStage.PlaySuperBonusClick;
                _bottomPanel.SnConnectClick += OnSnConnectClick;
                // Each Updated from the gift manager triggers a fresh count from the server.
                lobbyStage._giftManager.Updated += UpdateGiftCounter;
                // The panel is shown first and then its gift counter is loaded.
                IsPanelVisible = true;
                UpdateGiftCounter();
            }

            private async void OnSnConnectClick()
            {
                await _lobbyStage.ReloginInSocialNetworkMode();
            }

            /// <summary>
            /// Sets the indicator to zero locally without asking the server; the next
            /// UpdateGiftCounter replaces it with the real count.
            /// </summary>
            public void ClearGiftCounter()
            {
                _bottomPanel.UpdateBonusAndGiftsIndicator(0);
            }

            public void HideDecoration()
            {
                _bottomPanel.HideDecoration();
            }

            public void ShowDecoration()
            {
                _bottomPanel.ShowDecoration();
            }

            public void Unload()
            {
                // This early return makes repeated calls harmless, so Dispose after the stage's
                // OnUnload does nothing more.
                if (_lobbyStage == null)
                {
                    return;
                }
                _bottomPanel.GiftsClick -= _lobbyStage.BottomPanelOnGiftsClick;
                _bottomPanel.OpenFriendsClick -= _lobbyStage.OpenFriendsClick;
                _bottomPanel.PlaySuperBonusClick -= _lobbyStage.PlaySuperBonusClick;
                _bottomPanel.SnConnectClick -= OnSnConnectClick;
                _lobbyStage._giftManager.Updated -= UpdateGiftCounter;
                // Must come before _lobbyStage is cleared, because the setter reads the stage's
                // component manager.
                IsPanelVisible = false;
                _bottomPanel.Deinitialize();
                _lobbyStage = null;
            }

            public void Update(GameTime time)
            {
                _bottomPanel.Update(time);
            }

            /// <summary>
            /// The indicator counts the gifts waiting on the server, again whenever the gift manager
            /// reloads them; a failed request leaves it as it is.
            /// </summary>
            public async void UpdateGiftCounter()
            {
                // A null gift array counts as zero; three gifts set the indicator to 3.
                try
                {
                    var gifts = await _lobbyStage._giftManager.GetGiftsAsync();
                    _bottomPanel.UpdateBonusAndGiftsIndicator(gifts == null ? 0 : gifts.Length);
                }
                catch (Core.AppException ex)
                {
                    Log.Warn("Gift counter was not updated", ex);
                }
            }

            public void ChangePromotionIndicatorsVisibility(bool hyperPowerIndicatorEnabled, bool recentPayer)
            {
                // Disabled gives None and Default whatever recentPayer is. Enabled with a recent
                // payer gives HyperPowerRed and HyperPower, and enabled without one gives
                // HyperPowerGray and Default.
                if (!hyperPowerIndicatorEnabled)
                {
                    _bottomPanel.VisibleIndicators = PromotionIndicatorsGroup.None;
                    _bottomPanel.ProgressBarState = ProgressBarState.Default;
                    return;
                }

                _bottomPanel.VisibleIndicators = recentPayer ? PromotionIndicatorsGroup.HyperPowerRed : PromotionIndicatorsGroup.HyperPowerGray;
                _bottomPanel.ProgressBarState = recentPayer ? ProgressBarState.HyperPower : ProgressBarState.Default;
            }

            /// <summary>
            /// Disposing is the same as Unload, including its early return when already unloaded.
            /// </summary>
            public void Dispose()
            {
                Unload();
            }
        }
    }
}
