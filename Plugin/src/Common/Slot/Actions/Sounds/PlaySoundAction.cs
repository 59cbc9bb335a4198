/*
 * Starts a sound through an ancestor's "sound" state when one exists, otherwise calls Play
 * directly, and passes false as executeOnEnd.
 */
using Evtero.Scene;

namespace Plugin.Common.Slot.Actions.Sounds
{
    internal class PlaySoundAction : BaseSoundAction
    {
        protected override string StateName { get { return "sound"; } }

        public PlaySoundAction(BaseSoundSceneObject sound)
            : base(sound, false)
        {
        }

        protected override void ExecuteSoundAction()
        {
            Sound.Play();
        }
    }
}
