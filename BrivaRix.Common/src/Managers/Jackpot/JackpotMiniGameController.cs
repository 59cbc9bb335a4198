/*
 * Runs the jackpot minigame after a spin. A spin response stores a jackpot token, and the next
 * reel Stop or SlotStoppedEvent uses it to create a minigame on the server and then play it. When
 * both calls succeed, a blocking action is queued. It shows the compensation substage, then the
 * jackpot substage for Invalid or x25 results, then adds the win to the session coins and
 * refreshes user info. JackpotTokenChangedEvent reports valid while a minigame is pending and
 * invalid once it fails or finishes. The create and play responses sit in fields that the later
 * steps read.
 */
using ApiCommunication.Network;

using BrivaRix.Common.Screens.Overlay;
using BrivaRix.Common.Stages;
using BrivaRix.Common.Stages.Jackpot;
using BrivaRix.Common.Stages.Lobby;
using System;
using System.Linq;
using System.Threading.Tasks;

using Slots.Common;
using Slots.Common.API;
using Slots.Common.API.Model.Jackpot;
using Slots.Common.Events;
using Slots.Common.Events.Jackpot;
using Slots.Common.Lobby;
using SlotStoppedEvent = Plugin.Common.Slot.Events.SlotEvents.SlotStoppedEvent;
using Stop = Plugin.Common.Slot.Events.ReelsEvents.Stop;

namespace BrivaRix.Common.Managers.Jackpot
{
    public class JackpotMiniGameController : IListener<SpinResponseEvent>,
                                             IListener<SlotStoppedEvent>, IListener<Stop>, IDisposable
    {
        /// <summary>
        /// Type string the server uses for a jackpot-win option or result. Such entries are mapped
        /// to WinType.Invalid, which RunGame treats as needing the jackpot substage.
        /// </summary>
        private const string WIN_TYPE = "WIN_JACKPOT";

        private readonly JackpotController _jackpotController;
        private readonly IJackpotMinigameApi _jackpotMiniGameApi;
        private readonly StageFactory _stageFactory;
        private readonly IStageManager _stageManager;
        private readonly GameSession _gameSession;
        private readonly IEventAggregator _eventAggregator;
        private readonly RequestFacade _requestFacade;
        private readonly LobbyService _lobbyService;
        private readonly ILoadingOverlayManager _overlayManager;

        /// <summary>
        /// Set by CreateMiniGame and PlayMiniGame, with null on any failure. RunGame and its
        /// helpers read these fields later, so they must still hold this round's responses at that
        /// point.
        /// </summary>
        private JackpotCreateMinigameResponse _createMiniGameResponse;
        private UniformResponse<JackpotPlayMinigameResponse> _playMiniGameResponse;
        /// <summary>
        /// Token from the last spin response that has not been used yet. PrepareAndRunMinigame
        /// takes it, and CreateMiniGame may put it back.
        /// </summary>
        private string _jackpotToken;

        public JackpotMiniGameController(JackpotController jackpotController, IJackpotMinigameApi jackpotMiniGameApi,
            StageFactory stageFactory, IStageManager stageManager, GameSession gameSession,
            IEventAggregator eventAggregator, RequestFacade requestFacade, LobbyService lobbyService, ILoadingOverlayManager overlayManager)
        {
            _jackpotController = jackpotController;
            _jackpotMiniGameApi = jackpotMiniGameApi;
            _stageFactory = stageFactory;
            _stageManager = stageManager;
            _gameSession = gameSession;
            _requestFacade = requestFacade;
            _eventAggregator = eventAggregator;
            _lobbyService = lobbyService;
            _overlayManager = overlayManager;

            _eventAggregator.AddListener(this, true);
        }

        public void Dispose()
        {
            _eventAggregator.RemoveListener(this);
        }

        /// <summary>
        /// Reads the win amount and result details before any substage opens. The compensation
        /// substage always runs first, and the jackpot substage follows only for Invalid or x25.
        /// Coins are added only after the substages finish.
        /// </summary>
        private async Task RunGame()
        {
            double winAmount = GetWinAmount();
            JackpotWinInfo winInfo = GetWinInfo();
            JackpotWinInfo[] prizeValues = GetPrizeValues();

            await ShowCompensationMinigame(winAmount, winInfo, prizeValues);

            if (winInfo.WinType == WinType.Invalid || winInfo.WinType == WinType.x25)
                await ShowJackpotMinigame(winInfo);

            // The cast drops the fraction, so a win of 150.75 adds 150 coins.
            UpdateUserInfo((long)winAmount);

            _eventAggregator.SendMessage(new JackpotTokenChangedEvent() { IsTokenValid = false });
        }

        /// <summary>
        /// async void because it is an event handler: exceptions here are not observed by the
        /// caller. Both Stop and SlotStoppedEvent call it, but the token is cleared before the create
        /// call, so only the first call proceeds.
        /// </summary>
        private async void PrepareAndRunMinigame()
        {
            if (_jackpotToken == null)
                return;

            string jackpotToken = _jackpotToken;
            _jackpotToken = null;
            // On some failures CreateMiniGame puts the token back, so a later stop event can try
            // again.
            await CreateMiniGame(jackpotToken);

            if (_createMiniGameResponse == null)
                return;

            // The server accepted the minigame, so listeners are told a token is pending before
            // the play call, which may take several tries.
            _eventAggregator.SendMessage(new JackpotTokenChangedEvent() { IsTokenValid = true });
            await PlayMiniGame();

            if (_playMiniGameResponse == null)
            {
                _eventAggregator.SendMessage(new JackpotTokenChangedEvent() { IsTokenValid = false });
                return;
            }

            // Running the minigame is deferred through the blocking queue. The command carries a
            // condition that the current stage is completed, plus low priority.
            BlockingActionQueue.Instance.AddAction(new BlockingActionCommand(async () =>
            {
                await RunGame();
            }, BlockingActionCommandType.Jackpot_RunMinigame,
               () => _stageManager.CurrentStage.IsCompleted,
               BlockingActionPriorityType.Low, true));
        }

        private async Task ShowCompensationMinigame(double winAmount, JackpotWinInfo winInfo, JackpotWinInfo[] possibilityWins)
        {
            CompensationMinigameSubStage compensationMinigameSubStage = _stageFactory.CompensationMinigameSubStage();
            await _stageManager.CurrentStage.ShowSubStage<CompensationMinigameStageParams, StageResultBase>(
                compensationMinigameSubStage,
           new CompensationMinigameStageParams(possibilityWins, winAmount, winInfo));
        }

        private async Task ShowJackpotMinigame(JackpotWinInfo winInfo)
        {
            JackpotMinigameSubStage jackpotMinigameSubStage = _stageFactory.JackpotMinigameSubStage();
            await _stageManager.CurrentStage.ShowSubStage<JackpotMinigameStageParams, StageResultBase>(
                jackpotMinigameSubStage,
                new JackpotMinigameStageParams(winInfo));
        }

        /// <summary>
        /// Builds the choices shown by the compensation substage from the first step's options
        /// only. Each option becomes a WinType cast from its value, or Invalid when its type is
        /// WIN_TYPE. Label and amounts stay empty or zero.
        /// </summary>
        private JackpotWinInfo[] GetPrizeValues()
        {
            if (_createMiniGameResponse == null)
                return new JackpotWinInfo[0];

            var values = _createMiniGameResponse.mini_game.steps.First().options;

            var result = new JackpotWinInfo[values.Count()];
            for (int i = 0; i < values.Count(); i++)
            {
                var winType = (WinType)(values[i].type == WIN_TYPE ? (int)WinType.Invalid : (int)values[i].value);
                result[i] = new JackpotWinInfo(winType, "", 0, 0);
            }

            return result;
        }

        /// <summary>
        /// Adds the win to the local session at once, then fetches user info behind a global
        /// overlay, retrying until it succeeds. Cancellation is swallowed. Because this is async
        /// void, RunGame sends its final token event without waiting for the refresh.
        /// </summary>
        private async void UpdateUserInfo(long winAmount)
        {
            _gameSession.AddToCoins(winAmount);
            try
            {
                using (_overlayManager.ShowGlobalOverlay())
                {
                    await _requestFacade.CallAndRepeatWhileFails(() => _lobbyService.GetUserInfoAsync(),
                        _stageManager.CurrentStage.Screen);
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        private double GetWinAmount()
        {
            return _playMiniGameResponse.Data.win_amount;
        }

        /// <summary>
        /// The winning option id is the last entry of the play result. Each step's search
        /// overwrites winOption, so the match found in the last step is the one used. The prize is
        /// the option's own prize when set, otherwise the total win_amount.
        /// </summary>
        private JackpotWinInfo GetWinInfo()
        {
            JackpotMinigameOption winOption = new JackpotMinigameOption();
            long winId = _playMiniGameResponse.Data.result.Last();
            foreach (JackpotMinigameStep step in _createMiniGameResponse.mini_game.steps)
            {
                winOption = step.options.FirstOrDefault(option => option.option_id == winId);
            }
            var type = _playMiniGameResponse.Data.mini_game_result_type == WIN_TYPE ?
                                                                                    (int)WinType.Invalid :
                                                                                    (int)winOption.value;

            double prizeValue = winOption.prize.HasValue ? winOption.prize.Value : _playMiniGameResponse.Data.win_amount;

            return new JackpotWinInfo((WinType)type, winOption.label, winOption.value, prizeValue);
        }

        /// <summary>
        /// An API error whose code means the jackpot is turned off drops the token for good. A
        /// missing response keeps the token for a retry.
        /// </summary>
        private async Task CreateMiniGame(string jackpotToken)
        {
            try
            {
                _createMiniGameResponse = await _jackpotMiniGameApi.CreateMinigame(jackpotToken);
            }
            catch (ApiCommunication.Exceptions.ApiResponseException ex)
            {
                _createMiniGameResponse = null;
                if (!_jackpotController.JackpotIsTurnedOffError(ex.ErrorCode))
                {
                    // Other API error codes keep the token so the next stop event retries.
                    if (_jackpotToken == null) _jackpotToken = jackpotToken;
                }
            }
            catch (Core.NoResponseException)
            {
                _createMiniGameResponse = null;
                // Puts the token back only if no newer spin has stored one during the await, so a
                // fresh token is never replaced by an older one.
                if (_jackpotToken == null) _jackpotToken = jackpotToken;
            }
        }

        /// <summary>
        /// Repeats the play call through RequestFacade while it fails, tied to the current screen.
        /// A missing, data-less or unsuccessful response, or an exception, leaves the field null.
        /// </summary>
        private async Task PlayMiniGame()
        {
            try
            {
                _playMiniGameResponse = await _requestFacade.CallAndRepeatWhileFails(() =>
                _jackpotMiniGameApi.PlayMinigame(_createMiniGameResponse.mini_game_id, _createMiniGameResponse.mini_game.version),
                    _stageManager.CurrentStage.Screen);

                if (_playMiniGameResponse == null || _playMiniGameResponse.Data == null || !_playMiniGameResponse.IsSuccessful)
                {
                    _playMiniGameResponse = null;
                }
            }
            catch (ApiCommunication.Exceptions.ApiResponseException)
            {
                _playMiniGameResponse = null;
            }
            catch (Core.NoResponseException)
            {
                _playMiniGameResponse = null;
            }

            if (_playMiniGameResponse != null)
            {
                // Also rejects "minigame not found" and "version conflict" codes on a response
                // that passed the check above, so PrepareAndRunMinigame stops and reports the
                // token invalid.
                if (_jackpotController.IsMiniGameNotFoundError(_playMiniGameResponse.ErrorCode) ||
                    _jackpotController.IsMiniGameVersionConflictError(_playMiniGameResponse.ErrorCode))
                {
                    _playMiniGameResponse = null;
                }
            }
        }

        #region Handled Events

        /// <summary>
        /// Stores the token only while the feature is enabled and ready. Each accepted response
        /// replaces any token not yet used, even with null.
        /// </summary>
        public void Handle(SpinResponseEvent message)
        {
            if (!_jackpotController.FeatureEnabledAndReady())
                return;

            if (message == null || message.SpinGameResponse == null)
                return;

            _jackpotToken = message.SpinGameResponse.jackpotToken;
        }

        /// <summary>
        /// Reel Stop and SlotStoppedEvent both lead to the same routine, and the token handling
        /// there keeps only one of them active at a time.
        /// </summary>
        public void Handle(Stop message)
        {
            PrepareAndRunMinigame();
        }

        public void Handle(SlotStoppedEvent message)
        {
            PrepareAndRunMinigame();
        }
        #endregion
    }
}
