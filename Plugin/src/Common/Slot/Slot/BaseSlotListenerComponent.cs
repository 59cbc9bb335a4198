/*
 * Receives SpinPressed messages through the listener base and turns each one into a DoSpin call on
 * the state machine supplied to the constructor, adding no state of its own beyond that reference.
 */
using Evtero.Scene;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.Events;
using static Plugin.Common.Slot.Events.FooterEvents;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;

namespace Plugin.Common.Slot.Slot
{
    /// <summary>
    /// Forwards each spin button press to the game state machine as a spin.
    /// </summary>
    internal class BaseSlotListenerComponent : ListenerSlotComponent,
        IListener<SpinPressed>
    {
        private readonly GameStateMachine<SpinResponse> _stateMachine;
        
        public BaseSlotListenerComponent(GameStateMachine<SpinResponse> stateMachine)            
        {
            _stateMachine = stateMachine;
        }

        public void Handle(SpinPressed message)
        {
            // Each press makes one call, and nothing here checks whether a spin is already
            // running.
            _stateMachine.DoSpin();
        }
    }
}
