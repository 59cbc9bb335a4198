/*
 * Runs a modal screen on which the player taps an item to collect a bonus. The tap sends a collect
 * request carrying the transaction id, checks every returned reward value, and plays the win
 * animation. When the animation ends, the winning reward is credited and user info is refreshed
 * before the stage completes. Initialize must supply the transaction id before the tap, and each
 * collect attempt resets it to 0. Unloading cancels the shared token source, disposes the screen
 * and completes the stage.
 */
namespace BrivaRix.Common.Stages.MGAP
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using BrivaRix.Common.Screens;
    using BrivaRix.Common.Screens.MGAP;
    using BrivaRix.Common.Screens.Overlay;
    using Core;
    using Slots.Common;
    using Slots.Common.Analytics.EventStreaming;
    using Slots.Common.Analytics.EventStreaming.Events;
    using Slots.Common.Lobby;
    using Slots.Common.Lobby.Model.Bonus.MGAP;
    using Slots.Common.Lobby.Model.UserInfo;
    using Slots.Common.Network;

    public class MGAPSubStage : StageBase<StageParamsBase, StageResultBase>
    {
        /// <summary>
        /// Both retrying server calls use this token, so cancelling it in OnUnload ends any retry
        /// loop that is still running.
        /// </summary>
        protected CancellationTokenSource CancellationTokenSource = new CancellationTokenSource();

        protected MGAPScreen _mgapScreen;

        protected IScreenFactory _screenFactory;

        protected LobbyService _lobbyService;

        protected long _transactionId;

        protected GameSession _gameSession;

        protected RequestFacade _requestFacade;
        
        protected IStageManager _stageManager;

        /// <summary>
        /// TryCollect stores the server response here, and OnComplete reads it after the animation
        /// to pick the winning reward.
        /// </summary>
        protected CollectMGapMessage _mgapResponse;

        protected ILoadingOverlayManager _overlayManager;

        /// <summary>
        /// OnComplete matches reward types against these two strings. A reward of any other type
        /// credits nothing, but user info is still refreshed.
        /// </summary>
        protected const string COINS = "COINS";

        protected const string DOUBLE_XP = "DOUBLE_XP";

        public override IViewContext Screen
        {
            get
            {
                return _mgapScreen;
            }
        }

        /// <summary>
        /// MGAPSubStage constructor
        /// </summary>
        public MGAPSubStage()
        {
            //empty
        }

        /// <summary>
        /// MGAPSubStage constructor
        /// </summary>
        public MGAPSubStage(
            IStageManager stageManager,
            IScreenFactory screenFactory,
            LobbyService lobbyService,
            GameSession gameSession,
            RequestFacade requestFacade,
            ILoadingOverlayManager overlayManager)
        {
            _screenFactory = screenFactory;
            _lobbyService = lobbyService;
            _gameSession = gameSession;
            _requestFacade = requestFacade;
            _stageManager = stageManager;
            _overlayManager = overlayManager;
        }

        /// <summary>
        /// Failures from building or showing the screen do not propagate out of this async void
        /// method. The catch turns them into a StageResultWithException.
        /// </summary>
        protected override async void OnRun()
        {
            try
            {
                _mgapScreen = await _screenFactory.MGAPScreen();

                _mgapScreen.OnItemClicked += OnClicked;

                _mgapScreen.Initialize();

                // The stage's completion task is passed to the parent's modal display together
                // with the screen.
                await Parent.Screen.ShowModalScreen(_mgapScreen, StageCompletionSource.Task);
            }
            catch (Exception ex)
            {
                // The checks below append their parts with no separator. For example, if both the
                // screen and Parameters are null, the message becomes "MGAPSubStage OnRun()
                // _mgapScreen == nullParameters == null".
                string message = "MGAPSubStage OnRun() ";
                if (_screenFactory == null)
                {
                    message += "_screenFactory == null";
                }

                if (_mgapScreen == null)
                {
                    message += "_mgapScreen == null";
                }

                if (Parameters == null)
                {
                    message += "Parameters == null";
                }

                if (Parent == null)
                {
                    message += "Parent == null";
                }
                else if (Parent.Screen == null)
                {
                    message += "Parent.Screen == null";
                }

                if (StageCompletionSource == null)
                {
                    message += "StageCompletionSource == null";
                }

                StageResultWithException stageResultWithException = new StageResultWithException(
                    new Exception("Probably user relogin from SA to FB mode when MGAPSubStage started to show. Message: " + message, ex));
                CompleteStage(stageResultWithException);
                return;
            }
        }

        /// <summary>
        /// Call this before the player taps, because the collect request sends whatever id is
        /// stored at that moment.
        /// </summary>
        public void Initialize(long transactionId)
        {
            _transactionId = transactionId;
        }

        protected async void OnClicked()
        {
            // Unsubscribing first means further taps do not send more collect requests.
            _mgapScreen.OnItemClicked -= OnClicked;
            EventStream.PostEvent(new MgapUserActionEvent(_transactionId, MgapUserActionType.Try));
            await TryCollect();
        }

        /// <summary>
        /// If the request fails, or any reward value is invalid, the stage completes with an empty
        /// result. In that case there is no animation and nothing is credited. The finally block
        /// clears the transaction id in every case.
        /// </summary>
        protected async Task TryCollect()
        {
            try
            {
                _mgapResponse = await SendCollectRequest();
                StartWinAnimation();
            }
            catch (MGAPCollectException)
            {
                CompleteStage(new StageResultBase());
            }
            catch (Exception)
            {
                CompleteStage(new StageResultBase());
            }
            finally
            {
                _transactionId = 0;
            }
        }

        protected void StartWinAnimation()
        {
            // The handler is attached before the animation starts so that OnComplete runs when it
            // ends.
            _mgapScreen.AllAnimationEnded += OnComplete;
            _mgapScreen.OnShowWinAnim(_mgapResponse);
        }

        /// <summary>
        /// Returns true only for a string that parses as a nonzero int. For example, "500" and "-5"
        /// pass, while "0", "abc", "", null and "3000000000" (which is beyond the int range) fail.
        /// </summary>
        private bool CheckRewardValue(string rewardValue)
        {
            int val = 0;
            if (!string.IsNullOrEmpty(rewardValue))
            {
                if (!int.TryParse(rewardValue, out val) || val == 0)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

            return true;
        }

        protected async Task<CollectMGapMessage> SendCollectRequest()
        {
            // The first attempt is a single call. Only when that call's Result is null is the
            // request repeated under a global overlay, until it succeeds or the token is
            // cancelled.
            SafeCallResult<CollectMGapMessage> safeCallResult =
                await _requestFacade.SafeCall(
                    () => _lobbyService.CollectMGapAsync(_transactionId));

            CollectMGapMessage response = safeCallResult.Result;

            if (response == null)
            {
                using (Static.OverlayManager.ShowGlobalOverlay())
                {
                    response = await _requestFacade.CallAndRepeatWhileFails(
                        () => _lobbyService.CollectMGapAsync(_transactionId),
                        _mgapScreen,
                        CancellationTokenSource.Token, false);
                }
            }

            // Every reward is validated, not only the winning one, so one bad value rejects the
            // whole response.
            for (int i = 0; i < response.rewards.Count; i++)
            {
                if (!CheckRewardValue(response.rewards[i].rewardValue))
                {
                    throw new MGAPCollectException("Invalid Reward Value = " + response.rewards[i].rewardValue, null);
                }
            }

            return response;
        }

        /// <summary>
        /// The reward is credited to the local session before the user-info refresh. The stage
        /// completes only after that refresh succeeds.
        /// </summary>
        protected async void OnComplete()
        {
            _mgapScreen.AllAnimationEnded -= OnComplete;

            MGapReward reward = _mgapResponse.rewards[_mgapResponse.winRewardIndex];

            switch (reward.rewardType)
            {
                case COINS:
                    CollectCoins(reward.coinsAmount);
                    break;
                case DOUBLE_XP:
                    CollectDoubleXP();
                    break;
            }

            try
            {
                using (_overlayManager.ShowGlobalOverlay())
                {
                    await _requestFacade.CallAndRepeatWhileFails(
                        () => _lobbyService.GetUserInfoAsync(),
                        _mgapScreen,
                        CancellationTokenSource.Token, true);
                }

                CompleteStage(StageResultBase.Empty);
            }
            catch (OperationCanceledException)
            {
                //ignore this exception
            }
        }

        protected void CollectDoubleXP()
        {
            _gameSession.DoubleXpFree = true;
        }

        /// <summary>
        /// The token is cancelled first so that pending retry loops stop before the screen they use
        /// is disposed.
        /// </summary>
        protected override void OnUnload()
        {
            base.OnUnload();

            CancellationTokenSource.Cancel();

            if (_mgapScreen != null)
            {
                _mgapScreen.OnItemClicked -= OnClicked;
                _mgapScreen.Dispose();
                _mgapScreen = null;
            }

            CompleteStage(StageResultBase.Empty);
        }

        protected void CollectCoins(long winAmount)
        {
            _gameSession.AddToCoins(winAmount);
        }
    }

    /// <summary>
    /// SendCollectRequest throws this when a reward value fails validation, and TryCollect catches
    /// it.
    /// </summary>
    public class MGAPCollectException : AppException
    {
        /// <summary>
        /// MGAPCollectException constructor
        /// </summary>
        public MGAPCollectException(string message, Exception ex) : base(message, ex)
        {
        }
    }
}
