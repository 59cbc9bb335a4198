using BrivaRix.Common;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Actions;
using Evtero.Scene;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;
using Evtero.Entities;

namespace Plugin.Common.Slot.Slot.Slot80
{
    /// <summary>
    /// Free-spins background sound that passes a fixed set of names to the base class. It adds
    /// LowSound, which plays the sound at the given index in the "low_sound" state.
    /// </summary>
    internal class WildMonkeysFreeSpinsBgSoundComponent : AlternativeFreeSpinsBgSoundComponent
    {
        private const string LOW_SOUND_STATE = "low_sound";

        public WildMonkeysFreeSpinsBgSoundComponent() : base("sound", "default", "reels_freespins",
            "reels_freespins_silly") { }


        public void LowSound(int soundIndex = 0)
        {
            PlaySoundByState(LOW_SOUND_STATE, soundIndex);
        }
    }
}
