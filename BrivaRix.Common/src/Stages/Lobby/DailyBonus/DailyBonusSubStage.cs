/*
 * Runs the daily bonus wheel as a modal over the parent screen and completes the stage with a
 * DailyBonusSubStageResult. OnRun creates the screen, starts the modal bound to the stage
 * completion task, shows the bonus data and wires the four screen events. A spin requests the
 * bonus from the lobby service and fills the shared _winInfo. "Get more" asks for the friends
 * permission, recounts friends and re-requests the amounts. Collecting reports _winInfo's total;
 * cancelling, failures and unloading complete the stage with Success false. Social network errors
 * complete it with the exception, and AppException or cancellation cancel it.
 */
using System;
using System.Threading.Tasks;
using BrivaRix.Common.Screens;
using BrivaRix.Common.Screens.Overlay;
using BrivaRix.Common.Utils;
using Slots.Common;
using Slots.Common.Analytics;
using Analytics = Slots.Common.Analytics;
using Slots.Common.Analytics.EventStreaming;
using Slots.Common.Authentication.Flow;
using Slots.Common.Authentication.SocialNetwork;
using Slots.Common.DeviceInfo;
using Slots.Common.Lobby;
using Slots.Common.Lobby.Model.Bonus;
using Slots.Common.Lobby.Model.UserInfo;
using Slots.Common.Navigation;
using Slots.Common.Network;
using Evtero;
using Core;
using ReelsEngine;
using System.Collections.Generic;
using BrivaRix.Common.Screens.Popups;
using BrivaRix.Common.Screens.DailyBonus;
using BrivaRix.Common.FeaturesChecker;

namespace BrivaRix.Common.Stages.Lobby.DailyBonus
{
    public sealed class DailyBonusSubStage : StageBase<DailyBonusStageParams, DailyBonusSubStageResult>
    {
        readonly GameSession _gameSession;
        readonly UserSettings _userSettings;
        readonly LobbyService _lobbyService;
        readonly ISocialService _socialService;
        readonly ScreenFactory _screenFactory;
        readonly RequestFacade _requestFacade;
        readonly AuthenticationFlowFacade _authenticationFlowFacade;
        DailyBonusScreen _dailyBonusScreen;
        readonly IFeaturesChecker _featureChecker;
        /// <summary>
        /// Shared by the spin, recalculation and collect handlers, so the amount reported on
        /// collect includes any friends recalculation made before it.
        /// </summary>
        readonly DailyBonusWinInfo _winInfo = new DailyBonusWinInfo();

        public DailyBonusSubStage(GameSession gameSession, UserSettings userSettings, LobbyService lobbyService,
                                  ScreenFactory screenFactory, RequestFacade requestFacade, ISocialService socialService,
                                  AuthenticationFlowFacade authenticationFlowFacade, IFeaturesChecker featureChecker)
        {
            _gameSession = gameSession;
            _userSettings = userSettings;
            _lobbyService = lobbyService;
            _screenFactory = screenFactory;
            _socialService = socialService;
            _requestFacade = requestFacade;
            _featureChecker = featureChecker;
            _authenticationFlowFacade = authenticationFlowFacade;
        }

        public override IViewContext Screen
        {
            get
            {
                return _dailyBonusScreen;
            }
        }

        protected override async void OnRun()
        {
            try
            {
                Analytics.Analytics.Instance.ScreenShown("DailyBonus");

                _dailyBonusScreen = await _screenFactory.DailyBonus();
                _dailyBonusScreen.BibIndicatorVisible = _featureChecker.IsEnabled(FeatureType.BiggerAndBetterIndicators);

                // The modal task is taken before Show and the event wiring, and it is awaited only
                // after them, so the screen is populated while it is being presented.
                Task dailyBonusStageCompletionTask = Parent.Screen.ShowModalScreen(_dailyBonusScreen, StageCompletionSource.Task);

                _dailyBonusScreen.Show(Parameters.DailyBonusInfo, Parameters.UserInfo);
                _dailyBonusScreen.SpinBtnClicked += OnSpinBtnClicked;
                _dailyBonusScreen.GetMoreBtnClicked += OnGetMoreBtnClicked;
                _dailyBonusScreen.BonusCollected += OnBonusCollected;
                _dailyBonusScreen.Canceled += OnDailyBonusCanceled;
                await dailyBonusStageCompletionTask;

                // Runs only after the stage completion task lets the modal finish. An exception
                // skips it and goes to the catch.
                _screenFactory.ReleaseDailyBonusScreen();
            }
            catch (Exception exception)
            {
                // Builds a note naming which of the factory, screen, Parent, Parent.Screen and
                // Parameters were null when the failure occurred. Parent.Screen is checked only
                // when Parent exists.
                string debugInfo = "DailyBonusSubStage OnRun() ";

                if (_screenFactory == null)
                {
                    debugInfo += "_screenFactory == null; ";
                }

                if (_dailyBonusScreen == null)
                {
                    debugInfo += "_dailyBonusScreen == null; ";
                }

                if (Parent == null)
                {
                    debugInfo += "Parent == null; ";
                }
                else if (Parent.Screen == null)
                {
                    debugInfo += "Parent.Screen == null; ";
                }

                if (Parameters == null)
                {
                    debugInfo += "Parameters == null; ";
                }

                // The original exception is kept as the inner exception, so callers receive both
                // the note and the cause.
                var stageResult = new DailyBonusSubStageResult { Success = false };
                stageResult.Exception = new Exception(@"Probably user relogin from SA to FB mode when Stage started to show. Message: " + debugInfo, exception);
                CompleteStage(stageResult);
            }
        }

        private void OnDailyBonusCanceled()
        {
            Complete(new DailyBonusSubStageResult { Success = false });
        }

        /// <summary>
        /// Forwards frame updates only after the screen has been created.
        /// </summary>
        public override void Update(GameTime time)
        {
            if (_dailyBonusScreen != null)
                _dailyBonusScreen.Update(time);
        }

        /// <summary>
        /// Detaches every screen handler before disposing the screen, so no late event can reach
        /// this stage.
        /// </summary>
        protected override void OnUnload()
        {
            base.OnUnload();

            if (_dailyBonusScreen != null)
            {
                _dailyBonusScreen.SpinBtnClicked -= OnSpinBtnClicked;
                _dailyBonusScreen.GetMoreBtnClicked -= OnGetMoreBtnClicked;
                _dailyBonusScreen.BonusCollected -= OnBonusCollected;
                _dailyBonusScreen.Canceled -= OnDailyBonusCanceled;
                _dailyBonusScreen.Dispose();
                _dailyBonusScreen = null;
            }

            // Unloading always ends with an unsuccessful result, the same as a user cancel.
            OnDailyBonusCanceled();
        }

        /// <summary>
        /// BonusAmount is read from _winInfo at the moment of collection, for example (100 + 50 +
        /// 20) * 2 = 340.
        /// </summary>
        private void OnBonusCollected(bool shared)
        {
            Complete(new DailyBonusSubStageResult { Success = true, ShareInSocialNetwork = shared, BonusAmount = _winInfo.TotalWinAmount });
        }

        void Complete(DailyBonusSubStageResult result)
        {                
            CompleteStage(result);
        }

        /// <summary>
        /// For a social-authenticated session it first checks the friends permission, then requests
        /// the bonus. On success it stores the response in _winInfo and waits for the wheel to stop
        /// on the winning segment.
        /// </summary>
        protected async void OnSpinBtnClicked()
        {
            try
            {
                if (_gameSession.AuthenticationState == AuthenticationState.SocialAuthenticated)
                    await UpdateFriendsCount();

                // This first request passes -1 as the friends count. RecalculateDailyBonus repeats
                // the request with the counted friends.
                SafeCallResult<CollectDailyBonusResponse> result =
                    await _requestFacade.SafeCall(() => _lobbyService.CollectDailyBonusInfoAsync("whell_fortune", -1), Screen, CancellationToken, false, false);

                // A failed request ends the stage at once with Success false, and the wheel never
                // spins.
                if (!result.Success)
                {
                    Analytics.Analytics.Instance.DailyBonusCollectFailed();
                    Complete(new DailyBonusSubStageResult { Success = false });
                    return;
                }

                Analytics.Analytics.Instance.DailyBonusCollected();
                _socialService.LogFBEvent("Daily Bonus Collected");

                _winInfo.SetWinInfo(result.Result);

                await _dailyBonusScreen.FinishWithSegment(_winInfo);
            }
            catch (SocialNetworkException e)
            {
                // The result carries the exception and leaves Success at its default of false.
                CompleteStageWithException(e);
            }
            catch (AppException)
            {
                CancelStage();
            }
            catch (OperationCanceledException)
            {
                CancelStage();
            }
        }

        /// <summary>
        /// Does nothing when the friends permission is granted. When it is missing, FriendsCount is
        /// set to -1, the stored game friends count is reset to 0 and the auth properties are
        /// pushed.
        /// </summary>
        protected async Task UpdateFriendsCount()
        {
            var missingPerms = await _socialService.CheckPermissions(new List<string> { _socialService.AllPermissions.Friends });
            if (missingPerms.Count > 0)
            {
                _winInfo.FriendsCount = -1;
                _userSettings.SocialNetworkUserInfo.GameFriendsCount = 0;
                await _authenticationFlowFacade.UpdateAuthPropertiesAsync();
            }
        }

        /// <summary>
        /// Passed as the popup callback to SocialServiceHelper.RequestPermsWithPopup. Its bool is
        /// the popup's modal result. The shown upsell is always logged, and the grant only when the
        /// result is true.
        /// </summary>
        protected async Task<bool> ShowGetMorePopup()
        {
            GetMorePopup popup = await _screenFactory.GetSimplePopup<GetMorePopup>();

            Analytics.Analytics.Instance.FbFriendsUpsellShown("Daily Bonus");
            EventStream.PostEvent(new SocialNetworkEvent(SocialNetEvents.UpsellShown).info("Daily Bonus"));

            bool result = await _dailyBonusScreen.ShowModal(popup, fade: 0.35f);

            if (result)
            {
                Analytics.Analytics.Instance.FbFriendsUpsellGranted();
                EventStream.PostEvent(new SocialNetworkEvent(SocialNetEvents.Upsell));
            }
            return result;
        }

        /// <summary>
        /// Requests the friends permission, showing the upsell popup through ShowGetMorePopup. Only
        /// when that returns true does it recount friends and push every score bar value to the
        /// screen.
        /// </summary>
        protected async void OnGetMoreBtnClicked()
        {
            try
            {
                List<string> requestedPerms = new List<string> { _socialService.AllPermissions.Friends };
                if (await SocialServiceHelper.RequestPermsWithPopup(_socialService, ShowGetMorePopup, requestedPerms))
                {
                    await RecalculateDailyBonus();
                    _dailyBonusScreen.SetScoreBarValues(_winInfo.DailyBonusAmount, _winInfo.FriendsBonusAmount, _winInfo.FriendsCount, _winInfo.HouseBonusAmount, _winInfo.HousePercent, _winInfo.Multiplier, _winInfo.TotalWinAmount);
                }
            }
            catch (SocialNetworkException e)
            {
                CompleteStageWithException(e);
            }
            catch (AppException)
            {
                CancelStage();
            }
            catch (OperationCanceledException)
            {
                CancelStage();
            }
        }
        /// <summary>
        /// Changes only FriendsCount when no friends are returned. Otherwise it stores the count,
        /// updates the auth properties and re-requests the bonus with that count. House amount,
        /// percent and multiplier are left as set by the spin.
        /// </summary>
        public async Task RecalculateDailyBonus()
		{
            try{
                SocialNetworkFriend[] networkFriends = await _socialService.GetFriends();

                // GetLength(0) of this one-dimensional array is its element count.
                _winInfo.FriendsCount = networkFriends.GetLength(0);
                if (_winInfo.FriendsCount > 0)
                {
                    _userSettings.SocialNetworkUserInfo.GameFriendsCount = (int)_winInfo.FriendsCount;

                    await _authenticationFlowFacade.UpdateAuthPropertiesAsync();

                    SafeCallResult<CollectDailyBonusResponse> jackpotUpdateResult =
                                            await _requestFacade.SafeCall(() => _lobbyService.CollectDailyBonusInfoAsync("whell_fortune",
                                            (int)_winInfo.FriendsCount), Screen, CancellationToken, false, false);
                    if (jackpotUpdateResult.Success)
                    {
                        _winInfo.DailyBonusAmount = jackpotUpdateResult.Result.amount;
                        _winInfo.FriendsBonusAmount = jackpotUpdateResult.Result.friendsAmount;
                        Analytics.Analytics.Instance.DailyBonusFriendsCalc();
                    }
                    else
                    {
                        // On a failed request only the friends part is dropped, so the daily
                        // amount from the earlier spin stays in the total.
                        _winInfo.FriendsBonusAmount = 0;
                        Analytics.Analytics.Instance.DailyBonusFriendsCalcFailed();
                    }
                }
            }
			catch (SocialNetworkException e)
			{
				CompleteStageWithException(e);
			}
		}
		
        /// <summary>
        /// Builds a result with only Exception set, so Success is false and BonusAmount is 0.
        /// </summary>
        protected void CompleteStageWithException(Exception ex)
        {
            CompleteStage(new DailyBonusSubStageResult { Exception = ex });
        }
    }
}
