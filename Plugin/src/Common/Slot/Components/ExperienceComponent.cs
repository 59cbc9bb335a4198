/*
 * Feeds the player's experience progress from spins through the game state machine. Load takes the
 * session, reels game and response wrapper from the load context. Initialize needs _reelsGame from
 * Load; it gets the bet manager and the state machine and hooks the MakeRequest state. On
 * Entering, the experience indicator is animated. Once the state is entered with a response,
 * experience is added for the total feature value, scaled by that response's multiplier. Unload
 * unhooks both handlers and clears every reference before the base unload runs.
 */
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;

using Evtero.Scene;

using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.Slot;
using Plugin.VideoSlot;

using Slots.Common;

namespace Plugin.Common.Slot.Components
{
    class ExperienceComponent : EnvironmentComponent
    {
        private GameSession _gameSession;
        private GameFeatureManager _gameFeatureManager;
        private BaseReelsGame _reelsGame;
        private GameStateMachine<SpinResponse> _gameStateMachine;
        private ResponseWrapper _responseWrapper;

        public override void ProcessEnvironment(MachineEnvironment environment)
        {
        }

        public override void Initialize()
        {
            base.Initialize();
            _gameFeatureManager = MachineEnvironment.BetManager;
            _gameStateMachine = _reelsGame.GameEnvironment.GetGameStateMachine<GameStateMachine<SpinResponse>>();

            _gameStateMachine.MakeRequest.Entering += OnMakeRequestStart;
            _gameStateMachine.MakeRequest.ParamedEntered += MakeRequest_ParamedEntered;
        }

        /// <summary>
        /// Skipped when the state is entered without a current response, so no experience is added
        /// for that entry.
        /// </summary>
        void MakeRequest_ParamedEntered(SpinResponse current, SpinResponse previous)
        {
            if (current != null)
            {
                // The total feature value is read when the response arrives, not when the request
                // started.
                _gameSession.ExperienceController.Add(_gameFeatureManager.TotalFeatureValue, current.ExperienceMultiplier);
            }
        }

        public override void Unload(LoadContext context)
        {
            // Null when Initialize never ran, in which case there is nothing to unhook.
            if (_gameStateMachine != null)
            {
                _gameStateMachine.MakeRequest.Entering -= OnMakeRequestStart;
                _gameStateMachine.MakeRequest.ParamedEntered -= MakeRequest_ParamedEntered;
            }

            _gameSession = null;
            _gameFeatureManager = null;
            _reelsGame = null;
            _gameStateMachine = null;
            _responseWrapper = null;

            base.Unload(context);
        }

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _gameSession = context.GameSession;
            _reelsGame = context.ReelsGame;
            _responseWrapper = context.ResponseWrapper;
        }

        protected void OnMakeRequestStart()
        {
            _gameSession.ExperienceController.AnimateIndicator();
        }
    }
}
