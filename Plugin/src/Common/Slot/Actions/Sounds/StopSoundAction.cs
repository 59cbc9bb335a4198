/*
 * Stops a sound through an ancestor's "stop_sound" state if one is present, otherwise calls Stop
 * directly, and passes true as executeOnEnd.
 */
using Evtero.Scene;

namespace Plugin.Common.Slot.Actions.Sounds
{
    internal class StopSoundAction : BaseSoundAction
    {
        protected override string StateName { get { return "stop_sound"; } }

        public StopSoundAction(BaseSoundSceneObject sound)
            : base(sound, true)
        {
        }

        protected override void ExecuteSoundAction()
        {
            Sound.Stop();
        }
    }
}
