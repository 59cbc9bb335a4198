/*
 * Replaces direct play and stop of the free-spin sound with events posted to the sound container's
 * state machine. It posts "sound" to start, "stop_sound" to stop and "low_sound" for LowSound,
 * while subscriptions stay with the base class.
 */
using BrivaRix.Common.Utils;
using Evtero;
using static Plugin.Common.Slot.Events.ReelsEvents;
using Plugin.Common.Slot.Slot;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;

namespace Plugin.Common.Slot.FreeSpinSoundComponents
{
    class FreeSpinSoundStataMachineComponent:FreeSpinSoundComponent
    {
        protected override void StopSound()
        {
            _soundContainer.PostStateMachineEvent("stop_sound");
        }

        protected override void StartSound()
        {
            _soundContainer.PostStateMachineEvent("sound");
        }

        protected override void LowSound()
        {
            _soundContainer.PostStateMachineEvent("low_sound");
        }
    }
}
