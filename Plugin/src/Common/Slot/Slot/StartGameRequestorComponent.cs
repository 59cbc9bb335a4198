/*
 * Requests a new game start when the game state machine enters its end-of-free-spins state,
 * converts the reply to the engine's StartGameResponse, and then either restarts the machine with
 * a collapsing spin or resumes it. Load stores the reels game, request facade, service, session,
 * game info and cancellation source. ProcessEnvironment supplies the converter, and Initialize,
 * which needs the reels game from Load, subscribes to the state. Unsubscribe unhooks the handler
 * and clears every reference.
 */
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.ReelEngineExtentions;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Plugin.Common.Slot.Slot
{
    class StartGameRequestorComponent : EnvironmentComponent
    {
        private ResponseConverter _respConverter;
        private IRequestFacade _requestFacade;
        private Slots.Common.Plugin.GameService _gameService;
        private GameSession _gameSession;
        private GameInfo _gameInfo;
        private System.Threading.CancellationTokenSource _cancellationTokenSource;

        private BaseReelsGame _reelsGame;
        protected GameStateMachine<SpinResponse> _gameStateMachine;
        public override void Initialize()
        {
            base.Initialize();
            // Depends on Load having set _reelsGame before Initialize runs.
            _gameStateMachine = _reelsGame.GameEnvironment.GetGameStateMachine<GameStateMachine<SpinResponse>>();
            _gameStateMachine.EndOfFreeSpins.ParamedEntered += OnEndFreeSpins;
        }

        public override void Unsubscribe()
        {
            base.Unsubscribe();
            if(_gameStateMachine != null)
            {
                _gameStateMachine.EndOfFreeSpins.ParamedEntered -= OnEndFreeSpins;
            }
            _respConverter = null;
            _requestFacade = null;
            _gameService = null;
            _gameSession = null;
            _gameInfo = null;
            _cancellationTokenSource = null;
            _reelsGame = null;
            _gameStateMachine = null;
        }

        /// <summary>
        /// A null result, which occurs when the session was cleared while the request was pending,
        /// ends the handler without starting or resuming the state machine.
        /// </summary>
        protected virtual async void OnEndFreeSpins(SpinResponse current, SpinResponse previous)
        {
            StartGameResponse response = await DoStartGameRequestAsync();
            if (response == null)
            {
                return;
            }
            ProcessStartGameResponse(response);
        }

        protected virtual void ProcessStartGameResponse(StartGameResponse response)
        {
            // For a collapsing spin, the previously collapsed icons are added as one extra win
            // line of their reel positions, and collapsing is switched off. The reels are then
            // redrawn from the initial reels in reverse order, so [A,B,C] becomes [C,B,A], and the
            // machine starts again with this spin.
            if(response.SpinResponse.IsCollapsing)
            {
                var collapsedIcons = response.SpinResponse.PreviousCollapsedIcons;
                if (collapsedIcons != null && collapsedIcons.Count > 0)
                {
                    var deleteLine = new Line() { IconsIndexes = new System.Collections.Generic.List<int>(collapsedIcons.Select(p => p.positionOnReel)) };
                    response.SpinResponse.WinLines.Add(deleteLine);
                }
                response.SpinResponse.IsCollapsing = false;

                _reelsGame.ReelEngine.ForceUpdate(response.InitialReels.Select(p => p).Reverse().ToList());
                _gameStateMachine.DoStart(response.SpinResponse);
            }
            else
            {
                _gameStateMachine.Resume();
            }
        }

        public override void Load(LoadContext context)
        {
            base.Load(context);

            _reelsGame = context.ReelsGame;
            _requestFacade = context.RequestFacade;
            _gameService = context.GameService;
            _gameSession = context.GameSession;
            _gameInfo = context.GameInfo;
            _cancellationTokenSource = context.CancellationTokenSource;
        }

        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            _respConverter = environment.ResponseConverter;
        }

        protected async Task<StartGameResponse> DoStartGameRequestAsync()
        {
            // The lambda builds a fresh StartGameAsync call with the game type and subtype ids,
            // and the token from Load lets the repeated calls be cancelled.
            var response = await _requestFacade.CallAndRepeatWhileFails<Slots.Common.Plugin.Model.StartGameResponse>(() =>
            {
                return _gameService.StartGameAsync(_gameInfo.gameTypeId, _gameInfo.gameSubTypeId);
            }, _cancellationTokenSource.Token);

            // Checked after the await because Unsubscribe can clear the session while the request
            // is in flight.
            if (_gameSession == null)
            {
                return null;
            }
            // The user level and status from the service reply update the session before the reply
            // is converted.
            _gameSession.UpdateData(response.userLevel, response.userStatus);

            return _respConverter.Convert<Slots.Common.Plugin.Model.StartGameResponse, ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse>(response);
        }
    }
}
