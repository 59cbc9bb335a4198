/*
 * Ties the advanced start-bonus component into the game state machine. Initialize subscribes to
 * the Entered events of the Bonus and BonusRecovery states, and Unsubscribe removes those
 * handlers. On resume it does not call the base ResumeSlot. Instead it marks the recovery response
 * as still in bonus when the bonus game is not completed, resumes the state machine, and then
 * refreshes the free-spin flags and background.
 */
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;

using Evtero.States;

using Plugin.Common.Slot.Slot;

namespace Plugin.Common.Slot.Components
{
    class AdvancedStateMachineStartBonusComponent : AdvancedStartBonusComponent
    {
        private GameStateMachine<SpinResponse> _gameStateMachine;

        public AdvancedStateMachineStartBonusComponent(AlternativeFreeSpinsBgSoundComponent altFreeSpinsBgSoundComponent)
            : base(altFreeSpinsBgSoundComponent)
        {
        }

        public override void Initialize()
        {
            base.Initialize();
            _gameStateMachine = _reelsGame.GameEnvironment.GetGameStateMachine<GameStateMachine<SpinResponse>>();

            _gameStateMachine.Bonus.Entered += OnBonus;
            _gameStateMachine.BonusRecovery.Entered += OnBonusRecovery;
        }

        public override void Unsubscribe()
        {
            base.Unsubscribe();
            // Null when Initialize never ran, so there is nothing to detach.
            if (_gameStateMachine != null)
            {
                _gameStateMachine.Bonus.Entered -= OnBonus;
                _gameStateMachine.BonusRecovery.Entered -= OnBonusRecovery;
            }
        }

        protected override void ResumeSlot(bool bonusGameCompleted)
        {
            // Example: bonusGameCompleted = false sets IsBonus to true, so the recovery response
            // still counts as a bonus when the machine resumes.
            _gameStateMachine.BonusRecovery.CurrentResponse.IsBonus = !bonusGameCompleted;
            _gameStateMachine.Resume();

            CheckSlotState();
            SetSlotState();
        }
    }
}
