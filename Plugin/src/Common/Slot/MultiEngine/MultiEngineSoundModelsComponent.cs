/*
 * Gives the spin sound models multi-engine anticipation sounds, built from the anticipation reel
 * name and the environment.
 */
using Plugin.Common.Slot.SoundsComponents;
using ReelsEngine;

namespace Plugin.Common.Slot.MultiEngine
{
    class MultiEngineSoundModelsComponent : SpinSoundModelsComponent
    {
        protected override IAnticipationSounds CreateAnticipatorSounds(string anticipationReel)
        {
            return new MultiEngineAnticipationSounds(anticipationReel, MachineEnvironment);
        }
    }
}
