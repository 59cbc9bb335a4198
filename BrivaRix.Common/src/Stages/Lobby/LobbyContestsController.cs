/*
 * Keeps the lobby's contest list current and shows a contest welcome popup once per user. A
 * repeating 20-second game timer calls UpdateContests, which refreshes the contests manager and
 * then tries the welcome popup. When contests are enabled, the manager's ContestsUpdated event
 * pushes the new list to the lobby screen. The popup is offered only on Android, only when
 * contests exist and only if the user setting says it has not been shown. It is queued on
 * BlockingActionQueue so that it does not overlap other blocking lobby actions. Attach must supply
 * the lobby screen before updates or popups reach it.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using Slots.Common.Authentication.SocialNetwork;
using BrivaRix.Common.FeaturesChecker;
using BrivaRix.Common.Managers;
using BrivaRix.Common.Managers.Contests;
using BrivaRix.Common.Managers.Plugins;
using BrivaRix.Common.Screens;
using BrivaRix.Common.Screens.Lobby;
using BrivaRix.Common.Screens.Popups;
using BrivaRix.Common.Screens.Popups.Contests;
using Evtero;
using Slots.Common;
using Slots.Common.DeviceInfo;
using Slots.Common.Helpers;
using Slots.Common.Lobby;
using XLog;

namespace BrivaRix.Common.Stages.Lobby
{
    public class LobbyContestsController : ContestsControllerBase, ILobbyContestsController
    {
        private const float ContestsUpdateInterval = 20000; //20 sec

        private readonly UserSettings _userSettings;
        private ILobbyScreen _lobbyScreen;
        private readonly GameTimer _updateContestsTimer;
        private readonly bool _showWelcomeContestsPopup;

        public LobbyContestsController(IFeaturesChecker featuresChecker, IContestsManager contestsManager,
            IGameSession gameSession,
            IScreenFactory screenFactory,
            PluginsManager pluginsManager,
            UserSettings userSettings,
            IDeviceInfo deviceInfo,
            IFramePulse framePulse,
            RequestFacade requestFacade, ILobbyService lobbyService, ISocialService socialService)
            : base(contestsManager, gameSession, screenFactory, pluginsManager, requestFacade, lobbyService, socialService)
        {
            _userSettings = userSettings;
            _updateContestsTimer = new GameTimer(ContestsUpdateInterval, framePulse, GameTimer.TimerMode.Repeat);
            _updateContestsTimer.Elapsed += UpdateContests;
            if (_contestsManager.IsEnabled)
            {
                _contestsManager.ContestsUpdated += OnContestsUpdated;
                // Set only when contests are enabled; otherwise it stays false and the welcome
                // popup is never offered.
                _showWelcomeContestsPopup = deviceInfo.PlatformType == PlatformType.Android;
            }
        }

        public override void Dispose()
        {
            _updateContestsTimer.Elapsed -= UpdateContests;
            _contestsManager.ContestsUpdated -= OnContestsUpdated;
            base.Dispose();
        }

        public void Attach(ILobbyScreen lobbyScreen)
        {
            _lobbyScreen = lobbyScreen;
        }

        private async void UpdateContests()
        {
            await _contestsManager.UpdateAsync();
            await ShowWelcomeContestsPopupOnce();
        }

        private async Task ShowWelcomeContestsPopupOnce()
        {
            if (!_contestsManager.IsEnabled)
            {
                return;
            }

            if (_showWelcomeContestsPopup)
            {
                if (!CancellationToken.IsCancellationRequested)
                {
                    if (!_userSettings.ContestsPopupShown)
                    {
                        if (_contestsManager.HasAnyContest())
                        {
                            // The flag is set before queuing, so the popup is not offered again
                            // even if the queued action is cancelled or fails.
                            _userSettings.ContestsPopupShown = true;
                            try
                            {
                                // The catch covers only the AddAction call. The queued action runs
                                // later, inside the queue's own handling, at Low priority.
                                BlockingActionQueue.Instance.AddAction(new BlockingActionCommand(async () =>
                                {
                                    await ShowContestsPopupInternal();
                                }, BlockingActionCommandType.LobbyContestsController_UpdateContests, null, BlockingActionPriorityType.Low, true));
                            }
                            catch (OperationCanceledException)
                            {}
                        }
                    }
                }
            }
        }

        private async Task ShowContestsPopupInternal()
        {
            using (var popup = await _screenFactory.ContestWelcomePopup())
            {
                // The popup waits until the lobby is idle. Then the screen scrolls to the games
                // and the contest button blinks for as long as the modal is open. The using block
                // disposes the popup afterwards.
                await _lobbyScreen.WaitForIdle(CancellationToken);
                _lobbyScreen.SctollToGames();
                _lobbyScreen.BlinkContestButton(true);
                await _lobbyScreen.ShowModal(popup, CancellationToken, fade: 0.2f);
                _lobbyScreen.BlinkContestButton(false);
            }
        }

        public void ShowWelcomeContestsPopup()
        {
            // Not awaited, and it goes through the same enabled, platform, flag and contest
            // checks.
            ShowWelcomeContestsPopupOnce();
        }

        protected override IViewContext ViewContext => _lobbyScreen;

        private void OnContestsUpdated()
        {
            _lobbyScreen.UpdateContests(_contestsManager.Contests,
                _gameSession.AuthenticationState != Slots.Common.Authentication.Flow.AuthenticationState.Local);
        }

        public void ForceUpdate()
        {
            // Firing the timer runs UpdateContests right away instead of waiting for the next
            // 20-second tick.
            _updateContestsTimer.Fire();
        }
    }
}
