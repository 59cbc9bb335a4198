/*
 * Fades a sound by posting "fade_out" to an ancestor state machine that has that state, otherwise
 * stops it directly, and passes true as executeOnEnd.
 */
using Evtero.Actions;
using Evtero.Scene;

namespace Plugin.Common.Slot.Actions.Sounds
{
    internal class FadeStopSoundAction : BaseSoundAction
    {
        protected override string StateName { get { return "fade_out"; } }

        public FadeStopSoundAction(BaseSoundSceneObject sound)
            : base(sound, true)
        {
        }

        protected override void ExecuteSoundAction()
        {
            Sound.Stop();
        }
    }
}
