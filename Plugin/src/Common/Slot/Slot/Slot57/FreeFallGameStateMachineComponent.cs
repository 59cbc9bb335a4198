/*
 * Creates the free-fall state machine in place of the default one and publishes it on the game
 * environment. Initialize then takes the cheat area and the bet manager from MachineEnvironment
 * after base initialization.
 */
using Evtero;

namespace Plugin.Common.Slot.Slot.Slot57
{
    internal class FreeFallGameStateMachineComponent : NewGameStateMachineComponent
    {
        protected override void CreateGameStateMachine()
        {
            // The component passes itself as the spin requestor that the Respin state and the base
            // states use.
            _gameStateMachine = new FreeFallGameStateMachine<ReelsEngine.BaseGame.ReelNetAPI.SpinResponse>(_game, _framePulse, this);
            _gameEnvironment.AbstractGameStateMachine = _gameStateMachine;
        }

        public override void Initialize()
        {
            base.Initialize();
            _cheatArea = MachineEnvironment.CheatArea;
            _gameFeatureManager = MachineEnvironment.BetManager;
        }
    }
}
