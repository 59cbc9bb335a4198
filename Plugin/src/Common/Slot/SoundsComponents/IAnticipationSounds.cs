/*
 * Declares a provider that returns an array of sound scene objects for anticipation.
 */
using Evtero.Scene;

namespace Plugin.Common.Slot.SoundsComponents
{
    interface IAnticipationSounds
    {
        BaseSoundSceneObject[] GetSounds();
    }
}
