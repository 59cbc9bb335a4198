/*
 * Shows the level-up popup as a sub-stage. Under a global overlay, OnRun creates the popup,
 * fetches user info if the parameters lack it, sends a LevelUpEvent and requests user bonuses. It
 * then fills the popup with the coin reward, status points, level and sharing setting, and lets
 * the TRS controller handle the level up. Finally it shows the popup modally and completes the
 * stage with the user info and whether the user chose to share.
 */
using System;
using System.Security.Authentication;
using BrivaRix.Common.Managers.TotalRewardSocial;
using BrivaRix.Common.Screens;
using BrivaRix.Common.Screens.Overlay;
using BrivaRix.Common.Screens.Popups.LevelUp;
using Evtero;
using Slots.Common;
using Slots.Common.Events;
using Slots.Common.Lobby;
using Slots.Common.Helpers;
using Slots.Common.Lobby.Model.Bonus;
using Slots.Common.Network.ApiRequests;
using Slots.Common.Authentication.SocialNetwork;
using XLog;
using Plugin.Common;


namespace BrivaRix.Common.Stages
{
    public class LevelUpSubStage : StageBase<LevelUpStageParams, LevelUpStageResult>
    {
        private GameSession _gameSession;
        private TrsController _trsController;
        private IScreenFactory _screenFactory;
        private IEventAggregator _eventAggregator;
        private IRequestFacade _requestFacade;
        private ILoadingOverlayManager _overlayManager;
        private ILobbyService _lobbyService;
        private IBonusService _bonusService;
        private ISocialService _socialService;

        private NewLevelUpPopup _popup;
        public override IViewContext Screen { get { return _popup; } }
        public LevelUpSubStage(
            GameSession gameSession,
            TrsController totalRewardController,
            IBonusService bonusService,
            ILobbyService lobbyService,
            ISocialService socialService,
            IScreenFactory screenFactory,
            IEventAggregator eventAggregator,
            ILoadingOverlayManager overlayManager)
        {
            _screenFactory = screenFactory;
            _eventAggregator = eventAggregator;
            _gameSession = gameSession;
            _lobbyService = lobbyService;
            _overlayManager = overlayManager;
            _trsController = totalRewardController;
            _socialService = socialService;
            _bonusService = bonusService;
        }

        protected override async void OnRun()
        {
            // Close is the default, so an exception before or during the popup yields
            // IsNeedSharing false.
            var result = LevelUpPopupResult.Close;
            _requestFacade = Parameters.RequestFacade;
            try
            {
                // The overlay covers only loading and setup; it is disposed before the popup is
                // shown.
                using (_overlayManager.ShowGlobalOverlay())
                {
                    _popup = await _screenFactory.NewLevelUpPopup();

                    if (Parameters.UserInfo == null)
                    {
                        // The lobby call is repeated while it fails, bounded by the stage's
                        // cancellation token. The result is stored in the parameters so the stage
                        // result can return it.
                        Parameters.UserInfo = await _requestFacade.CallAndRepeatWhileFails(() => _lobbyService.GetUserInfoAsync(), CancellationToken);
                    }

                    // Not awaited; the level sent comes from the user info, not from NewLevelArgs.
                    _eventAggregator.SendMessageAsync(new LevelUpEvent(Parameters.UserInfo.userLevel.level));

                    var bonuses = await _requestFacade.CallAndRepeatWhileFails(() => _bonusService.GetUserBonusesAsync(), CancellationToken);
                    _popup.Init(
                        Parameters.NewLevelArgs.LevelRewards.rewardCointAmount,
                        _trsController.GetStatusPointsForLevelup(),
                        Parameters.UserInfo.userLevel.level,
                        _socialService.IsSharingEnabled());
                    _trsController.HandleLevelUp();
                }

                result = await Parent.Screen.ShowModal<LevelUpPopupResult>(_popup, CancellationToken, 0.85f);

            }
            catch (Exception)
            {
            }

            // Sharing is requested only when the popup returned CloseAndShare.
            CompleteStage(new LevelUpStageResult { IsNeedSharing = result == LevelUpPopupResult.CloseAndShare, UserInfo = Parameters.UserInfo});
        }

        protected override void OnUnload()
        {
            base.OnUnload();
            // Disposes the popup once and clears it; Screen then returns null.
            if (_popup != null)
            {
                _popup.Dispose();
                _popup = null;
            }
        }
    }
}
