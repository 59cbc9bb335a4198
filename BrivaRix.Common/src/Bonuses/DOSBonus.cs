/*
 * Runs the double-or-nothing bonus. Spin responses decide whether it is offered, and TryCollect
 * plays it as a sub-stage of the current stage. Each pass asks the game service to start a DOS
 * game, checks the start response and shows the DOS sub-stage with that round's data. The loop
 * repeats while the sub-stage reports an undone last round. Recovery state is fetched once per
 * collection and given to every pass, and the user's info is refreshed from the lobby once play
 * ends.
 */
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BrivaRix.Common.FeaturesChecker;
using BrivaRix.Common.Screens.Overlay;
using BrivaRix.Common.Stages;
using Slots.Common;
using Slots.Common.Analytics.EventStreaming;
using Slots.Common.Analytics.EventStreaming.Events;
using Slots.Common.Events;
using Slots.Common.Exceptions;
using Slots.Common.Lobby;
using Slots.Common.Lobby.Model.DOS;
using Slots.Common.Network;
using Slots.Common.Plugin;

namespace BrivaRix.Common.Bonuses
{
    public class DosBonus : IBonus, IListener<SpinResponseEvent>
    {
        private GameService _gameService;
        private IEventAggregator _eventAggregator;
        private IStageFactory _stageFactory;
        private IStageManager _stageManager;
        /// <summary>
        /// Written by every spin response and false until the first one arrives; IsBonusAvailable
        /// also needs the DOS feature to be enabled.
        /// </summary>
        private bool _isBonusAvailable;
        private RequestFacade _requestFacade;
        private ILoadingOverlayManager _overlayManager;
        private ILobbyService _lobbyService;
        
        private IFeaturesChecker _featuresChecker;

        /// <summary>
        /// Each read sends a new recovery request through CheckDosRecovery instead of returning a
        /// stored value.
        /// </summary>
        public Task<bool> IsNeedRecovery
        {
            get { return CheckDosRecovery(); }
        }

        public Task<bool> IsBonusAvailable
        {
            get
            {
                return Task.FromResult(_featuresChecker.IsEnabled(FeatureType.DOS) &&
                                       _isBonusAvailable);
            }
        }

        public void Handle(SpinResponseEvent ev)
        {
            var spinGameResponse = ev.SpinGameResponse;

            //bonus can be available only if doble_or_nothing exist (can be enabled or disabled) in response
            _isBonusAvailable = spinGameResponse.dosEnabled &&
                                !spinGameResponse.spinResult.scatter;

            // A spin that hit a scatter is not offered DOS even when the server enables it; the
            // display event is posted on every qualifying spin with that spin's timestamp.
            if (_isBonusAvailable)
            {
                EventStream.PostEvent(new DosDisplayInClientEvent(spinGameResponse.spinTs));
            }
        }

        public DosBonus(IEventAggregator eventAggregator, IStageFactory stageFactory, IStageManager stageManager,
            GameService gameService, RequestFacade requestFacade, ILoadingOverlayManager overlayManager, 
            ILobbyService lobbyService, IFeaturesChecker featuresChecker)
        {
            _eventAggregator = eventAggregator;
            _stageFactory = stageFactory;
            _stageManager = stageManager;
            _gameService = gameService;
            _requestFacade = requestFacade;
            _overlayManager = overlayManager;
            _lobbyService = lobbyService;
            _featuresChecker = featuresChecker;
        }

        public async Task<T> TryCollect<T>(StageBase requestedStage, CancellationToken cancellationToken = default(CancellationToken))
            where T : StageResultWithException, new()
        {

            // Read once before the loop, so every pass, including those replayed after an undo,
            // gets the same recovered flag.
            var recovered = await IsNeedRecovery;
            DosStageResult stageResult;
            do
            {
                // The overlay is disposed at the end of each pass, also when validation throws or
                // the start request is cancelled.
                using (_overlayManager.ShowGlobalOverlay())
                {
                    DOSStartResponse startGameResponse;
                    try
                    {
                        startGameResponse =
                            await
                                _requestFacade.CallAndRepeatWhileFails<DOSStartResponse>(
                                    async () => await _gameService.StartDOSGameAsync(), requestedStage.Screen,
                                    requestedStage.StageCancellationToken);
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancelling the stage token ends the bonus with default(T), which is null
                        // for these reference-type results, and skips the user info refresh.
                        return default(T);
                    }
                    // An invalid response throws here, so the sub-stage is not shown and the user
                    // info refresh is skipped.
                    ValidateStartDosResponce(startGameResponse);
                    var dosStage = _stageFactory.DosSubStage();
                    var result = await _stageManager.CurrentStage.ShowSubStage<DosStageParams, StageResultBase>(dosStage, 
                        new DosStageParams(startGameResponse.currentRoundIndex, startGameResponse.maxRoundsAmount, 
                        startGameResponse.originalWinAmount, startGameResponse.cardHistory, recovered, startGameResponse.dosToken));
                    // Any other result type becomes null here, which ends the loop and makes the
                    // final cast return null.
                    stageResult = result as DosStageResult;
                }
            } while (stageResult != null && stageResult.UndoLastRound);

            // Refreshes user info once play ends, repeating the call while it fails; the response
            // itself is discarded.
            await
                _requestFacade.CallAndRepeatWhileFails<Slots.Common.Lobby.Model.UserInfo.GetUserInfoResponse>(
                    async () => await _lobbyService.GetUserInfoAsync(), requestedStage.Screen,
                    requestedStage.StageCancellationToken);

            // Null when the last result was not a DosStageResult or cannot be cast to T.
            return stageResult as T;
        }

        /// <summary>
        /// Rejects a start response whose round range, win amount or token is unusable. It posts a
        /// fail impression first and then throws with one line for each check that failed. For
        /// example, currentRoundIndex 3 with maxRoundsAmount 2 fails, while 2 of 2 passes because
        /// the index may equal the maximum. A valid response posts a success impression instead.
        /// </summary>
        private static void ValidateStartDosResponce(DOSStartResponse startGameResponse)
        {
            if (startGameResponse.currentRoundIndex < 0 ||
                startGameResponse.maxRoundsAmount < 1 ||
                startGameResponse.currentRoundIndex > startGameResponse.maxRoundsAmount ||
                startGameResponse.originalWinAmount <= 0 ||
                string.IsNullOrWhiteSpace(startGameResponse.dosToken))
            {
                EventStream.PostEvent(new DosImpressionFailEvent(startGameResponse.dosToken));
                var reason = new StringBuilder("Problem in DOSStartResponse - ");
                if (startGameResponse.currentRoundIndex < 0)
                {
                    reason.Append("currentRoundIndex < 0\n");
                }
                if (startGameResponse.maxRoundsAmount < 1)
                {
                    reason.Append("maxRoundsAmount < 1\n");
                }
                if (startGameResponse.currentRoundIndex > startGameResponse.maxRoundsAmount)
                {
                    reason.Append("currentRoundIndex > startGameResponse\n");
                }
                if (startGameResponse.originalWinAmount <= 0)
                {
                    reason.Append("originalWinAmount <= 0\n");
                }
                if (string.IsNullOrWhiteSpace(startGameResponse.dosToken))
                {
                    reason.Append("dosToken not set\n");
                }
                throw new AnalyticException(reason.ToString());
            }
            EventStream.PostEvent(new DosImpressionSuccessEvent(startGameResponse.dosToken));
        }

        /// <summary>
        /// Any failure, whether an unsuccessful safe call or an exception, counts as no recovery,
        /// so TryCollect then treats the game as not recovered.
        /// </summary>
        private async Task<bool> CheckDosRecovery()
        {
            try
            {
                var result =
                    await
                        _requestFacade.SafeCall<DOSRecoveryResponse>(
                            async () => await _gameService.CheckDOSRecovery());
                if (result.Success)
                {
                    return result.Result.recovery;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return false;
        }
    }
}
