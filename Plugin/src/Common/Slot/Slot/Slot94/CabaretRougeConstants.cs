/*
 * Icon indexes for the ordinary and free-spins dancers, shared across components.
 */
using Plugin.Common.Slot.Components;

namespace Plugin.Common.Slot.Slot.Slot94
{
    class CabaretRougeConstants
    {
        public const int ORDINARY_DANCER_INDEX = 12;
        public const int FREE_SPINS_DANCER_INDEX = 13;
    }
}
