/*
 * Loads, reloads and collects the lobby's hourly bonus and drives the bottom panel's bonus display
 * and promotion indicators. Init must run first: it stores the panel, screen and cancellation
 * token and subscribes CollectBonus to the panel's collect click, which Dispose later removes. The
 * public entry points dispatch on the panel's bonus type; only HourlyBonus is handled, and any
 * other type throws NotSupportedException. Most work runs in async void methods that catch their
 * own exceptions. Server calls go through RequestFacade, and their results reach the panel through
 * SetBonusInternal.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using BrivaRix.Common.Bonuses;
using BrivaRix.Common.FeaturesChecker;
using BrivaRix.Common.Managers;
using BrivaRix.Common.Screens;
using BrivaRix.Common.Screens.Lobby;
using BrivaRix.Common.Screens.Panels;
using BrivaRix.Common.Screens.Popups;
using Core;
using Evtero;
using ReelsEngine;
using Slots.Common;
using Slots.Common.Authentication.SocialNetwork;
using Slots.Common.Exceptions;
using Slots.Common.Helpers;
using Slots.Common.Lobby;
using Slots.Common.Lobby.Model.Bonus;
using Slots.Common.Lobby.Model.Bonus.Info;
using Slots.Common.Network;
using XLog;

namespace BrivaRix.Common.Stages.Lobby
{
    public class LobbyBonusController : IDisposable
    {
        private static readonly Logger Log = LogManager.Default.GetLogger(nameof(LobbyBonusController));

        private readonly IStageManager _stageManager;
        private readonly IScreenFactory _screenFactory;
        private readonly ILobbyService _lobbyService;
        private readonly IBonusService _bonusService;
        private readonly RequestFacade _requestFacade;
        private readonly IGameSession _gameSession;
        private readonly ApplicationEventsAggregator _applicationEventsAggregator;
        private readonly ISocialService _socialService;
        private readonly Bonuses.SuperBonus _superBonus;
        private readonly IFeaturesChecker _featuresChecker;

        private IBottomPanel _bottomPanel;
        private BonusType _bonusType;
        private ILobbyScreen _screen;
        private CancellationToken _cancellationToken;

        public LobbyBonusController(IStageManager stageManager, IScreenFactory screenFactory, ILobbyService lobbyService,
            IBonusService bonusService,
            RequestFacade requestFacade,
            IGameSession gameSession,
            ApplicationEventsAggregator applicationEventsAggregator,
            ISocialService socialService,
            IFeaturesChecker featuresChecker,
            Bonuses.SuperBonus superBonus
            )
        {
            _stageManager = stageManager;
            _screenFactory = screenFactory;
            _lobbyService = lobbyService;
            _bonusService = bonusService;
            _requestFacade = requestFacade;
            _gameSession = gameSession;
            _applicationEventsAggregator = applicationEventsAggregator;
            _socialService = socialService;
            _superBonus = superBonus;
            _featuresChecker = featuresChecker;
        }

        /// <summary>
        /// The stored token later ends the retry loop, repeated requests and the session-expired
        /// popup creation.
        /// </summary>
        public void Init(IBottomPanel bottomPanel, ILobbyScreen lobbyScreen, CancellationToken cancellationToken)
        {
            _bottomPanel = bottomPanel;
            _bonusType = bottomPanel.BonusType;

            _bottomPanel.CollectBonusClick += CollectBonus;
            _screen = lobbyScreen;
            _cancellationToken = cancellationToken;
        }

        public void SetHourlyBonusAsync()
        {
            switch (_bonusType)
            {
                case BonusType.HourlyBonus:
                    ProcessHourlyBonusAsync();
                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        public void ReloadBonus()
        {
            switch (_bonusType)
            {
                case BonusType.HourlyBonus:
                    ReloadHourlyBonus();
                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        public void ReloadBonusExplicit()
        {
            switch (_bonusType)
            {
                case BonusType.HourlyBonus:
                    ReloadHourlyBonusExplicit();
                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        private void CollectBonus(int bonusId)
        {
            switch (_bonusType)
            {
                case BonusType.HourlyBonus:
                    CollectHourlyBonus(bonusId);
                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        private async Task SetBonusInternal(object bonusResponse)
        {
            // Before every update, the panel also receives whether the super bonus needs recovery,
            // awaited from _superBonus.
            _bottomPanel.SetBonus(bonusResponse, await _superBonus.IsNeedRecovery);
        }

        private async void ProcessHourlyBonusAsync()
        {
            try
            {
                try
                {
                    Log.Info("Loading hourly bonus info ...");
                    var bonusResponse = await _bonusService.GetUserBonusesAsync();
                    await SetBonusInternal(bonusResponse);
                    return;
                }
                catch (AppException)
                {
                    
                }
                
                // On an AppException it waits 15000 ms and then calls itself again as a new,
                // unawaited call. Loading therefore repeats until it succeeds or the token is
                // cancelled; cancellation makes Task.Delay throw OperationCanceledException, which
                // ends the loop.
                await Task.Delay(15000, _cancellationToken);
                ProcessHourlyBonusAsync();
            }
            catch (OperationCanceledException)
            { }
        }

        private async void ReloadHourlyBonus()
        {
            var sessionLost = false;
            try
            {
                // The panel's bonus is cleared before the request so that old data is not shown
                // during the reload.
                _bottomPanel.SetBonus(null, false);
                var response = await _requestFacade.CallAndRepeatWhileFails(
                    () => _bonusService.GetUserBonusesAsync().WithCancellation(_cancellationToken),
                    _screen, _cancellationToken, isTransactionalRequest: true);

                await SetBonusInternal(response);
            }
            catch (SessionLostException)
            {
                sessionLost = true;
            }
            catch (AppException)
            {
            }
            catch (OperationCanceledException)
            { }
            // Reconnect is called outside the catch, and only when the token is not cancelled, so
            // no session-expired popup appears after cancellation.
            if (sessionLost && !_cancellationToken.IsCancellationRequested)
            {
                Reconnect();
            }
        }

        /// <summary>
        /// Works like ReloadHourlyBonus, except the request is not wrapped in WithCancellation and
        /// there is no SessionLostException handler that leads to Reconnect.
        /// </summary>
        public async void ReloadHourlyBonusExplicit()
        {
            try
            {
                _bottomPanel.SetBonus(null, false);
                var response = await _requestFacade.CallAndRepeatWhileFails(
                    () => _bonusService.GetUserBonusesAsync(),
                    _screen, _cancellationToken, isTransactionalRequest: true);

                await SetBonusInternal(response);
            }
            catch (AppException)
            {
            }
            catch (OperationCanceledException)
            { }
        }

        private async void CollectHourlyBonus(int bonusId)
        {
            try
            {
                var info = await _requestFacade.CallAndRepeatWhileFails(
                    () => _bonusService.CollectUserBonusAsync(bonusId, ""),
                    _screen, _cancellationToken, isTransactionalRequest: true);

                // The collected amount is the new balance minus the coins the session held. For
                // example, 1500 - 1000 gives 500, logged at Info; zero or less is logged as a
                // warning. The value is cast to int for the panel.
                var chipsCount = info.balance - _gameSession.CurrentCoins;

                Log.Log(chipsCount > 0 ? LogLevel.Info : LogLevel.Warn, string.Format("Hourly bonus collected {0} coins", chipsCount));
                _socialService.LogFBEvent("Hourly Bonus Collected");
                _bottomPanel.StartBonusCollecting((int) chipsCount, _gameSession);
                

                await SetBonusInternal(info);
                // The bonus info comes from the collect response, so feature statuses are not
                // reloaded and no extra bonus request is made.
                await UpdatePromotionIndicators(false, info.bonusInfo);
            }
            catch (AppException e)
            {
                Log.Error("Hourly bonus collecting failed.", e);
                _bottomPanel.BonusCollectingFailed();
            }
            catch (OperationCanceledException)
            { }
        }

        private async void Reconnect()
        {
            try
            {
                // Creating the popup can be cancelled by the token, but the modal is shown with a
                // default token, so the token cannot close it once it is visible. After the modal
                // closes, the whole game is reloaded.
                var popup = await _screenFactory.SessionExpiredPopup().WithCancellation(_cancellationToken);
                await _screen.ShowModal(popup, default(CancellationToken), fade: 0.85f);
                _stageManager.ReloadGame();
            }
            catch (OperationCanceledException)
            {
            }
            catch (NullReferenceException)
            {
            }
            
        }

        

        public bool IsDisposed { get; private set; }
        /// <summary>
        /// Init must have run first; otherwise _bottomPanel is null here. The handler is removed
        /// before the panel is disposed.
        /// </summary>
        public void Dispose()
        {
            _bottomPanel.CollectBonusClick -= CollectBonus;
            _bottomPanel.DisposeIfNotNull();
            IsDisposed = true;
        }
       

        /// <summary>
        /// Fire-and-forget form that also reloads feature statuses before updating the indicators.
        /// </summary>
        public async void UpdatePromotionIndicators()
        {
            await UpdatePromotionIndicators(true, null);
        }

        /// <summary>
        /// If the feature is disabled or no special bonus is found, indicators are hidden and the
        /// bar is Default. Otherwise, recentPayer true gives the red indicator with the HyperPower
        /// bar, and false gives the gray indicator with the Default bar.
        /// </summary>
        public async Task UpdatePromotionIndicators(bool needUpdateFeatureChecker, BonusInfo bonusInfo = null)
        {
            if (needUpdateFeatureChecker)
            {
                await _featuresChecker.LoadFeatureStatuses();
            }

            if (!_featuresChecker.IsEnabled(FeatureType.HyperPowerIndicator))
            {
                _bottomPanel.VisibleIndicators = PromotionIndicatorsGroup.None;
                _bottomPanel.ProgressBarState = ProgressBarState.Default;
                return;
            }
            
            if (bonusInfo == null)
            {
                // With no bonus info supplied, the bonuses are fetched again.
                var lastBonus = await LoadBonusAsync();
                if (lastBonus == null)
                {
                    _bottomPanel.VisibleIndicators = PromotionIndicatorsGroup.None;
                    _bottomPanel.ProgressBarState = ProgressBarState.Default;
                    return;
                }
                bonusInfo = lastBonus.bonusInfo;
            }
            
            var visibleIndicators = bonusInfo.recentPayer
                ? PromotionIndicatorsGroup.HyperPowerRed
                : PromotionIndicatorsGroup.HyperPowerGray;

            _bottomPanel.VisibleIndicators = visibleIndicators;

            if (visibleIndicators == PromotionIndicatorsGroup.HyperPowerRed)
            {
                _bottomPanel.ProgressBarState = ProgressBarState.HyperPower;
            }
            else
            {
                _bottomPanel.ProgressBarState = ProgressBarState.Default;
            }
        }

        private async Task<Bonus> LoadBonusAsync()
        {
            // A failed call returns null, the same as having no SPECIAL_BONUS entry. Only the
            // first matching entry is used.
            var result = await _requestFacade.SafeCall(() => _bonusService.GetUserBonusesAsync());
            if (!result.Success)
            {
                return null;
            }
            return result.Result.userBonuses.FirstOrDefault(b => b.bonusType == "SPECIAL_BONUS");
        }
    }
}
