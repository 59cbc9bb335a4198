/*
 * Keeps the scene's panel in step with free-spin mode. It posts a state-machine event each time
 * free spins start or stop, and the spin response that comes with each event is ignored.
 */
using BrivaRix.Common.Utils;
using Evtero.Scene;
using Plugin.Common.Slot.Components;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace Plugin.Common.Slot.Slot.Slot107
{
    /// <summary>
    /// Switches the "panel" scene state machine between its free-spin and default looks.
    /// </summary>
    internal class CheeseBurgerFreeSpinsPanelComponent : SlotComponent
    {
        private SceneObject _panel;

        public override void Initialize()
        {
            // The lookup runs once here, so Initialize must run before the first free-spin event.
            _panel = MachineEnvironment.SlotScene.BFSearch<SceneObject>("panel");
        }

        public override void Subscribe()
        {
            // Each Subscribe needs a matching Unsubscribe, or the handlers fire once for every
            // extra subscription.
            MachineEnvironment.SlotState.StartFreeSpins += OnStartFreeSpins;
            MachineEnvironment.SlotState.StopFreeSpins += OnStopFreeSpins;
        }

        public override void Unsubscribe()
        {
            MachineEnvironment.SlotState.StartFreeSpins -= OnStartFreeSpins;
            MachineEnvironment.SlotState.StopFreeSpins -= OnStopFreeSpins;
        }

        private void OnStopFreeSpins(SpinResponse spinResponse)
        {
            _panel.PostStateMachineEvent("default");
        }

        private void OnStartFreeSpins(SpinResponse spinResponse)
        {
            _panel.PostStateMachineEvent("freespin");
        }
    }
}
