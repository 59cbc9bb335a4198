/*
 * Spin sound component built with eight regular sounds; it supplies multi-engine anticipation
 * sounds for the anticipation reel it is given.
 */
using Plugin.Common.Slot.SoundsComponents;

namespace Plugin.Common.Slot.Slot.Slot107
{
    internal class CheeseBurgerSpinSoundComponent : NReelSpinSoundComponent
    {
        private const int REGULAR_SOUNDS_COUNT = 8;

        public CheeseBurgerSpinSoundComponent() : base(REGULAR_SOUNDS_COUNT)
        {
        }

        protected override IAnticipationSounds CreateAnticipatorSounds(string anticipationReel)
        {
            return new MultiEngineAnticipationSounds(anticipationReel, MachineEnvironment);
        }
    }
}
