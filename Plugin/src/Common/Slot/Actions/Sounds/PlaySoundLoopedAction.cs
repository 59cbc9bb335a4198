/*
 * Behaves like PlaySoundAction but sets the sound to loop when the action is constructed, not when
 * it runs.
 */
using Evtero.Scene;

namespace Plugin.Common.Slot.Actions.Sounds
{
    internal class PlaySoundLoopedAction : PlaySoundAction
    {
        public PlaySoundLoopedAction(BaseSoundSceneObject sound)
            : base(sound)
        {
            if (Sound != null)
            {
                Sound.Loop = true;
            }
        }
    }
}
