/*
 * Holds constants for this slot; the giant icon and its line share id 0.
 */
namespace Plugin.Common.Slot.Slot.Slot93
{
    static class Slot93Constants
    {
        public const int GIANT_ICON_ID = 0;

        public const int GIANT_ICON_LINE_ID = 0;

        public const int SCATTER_ICON_ID = 1;

        public const int ANTICIPATION_TIME = 1200; // in miliseconds

        public const int COMPOSITE_ICON_ID = 12;

        public const int HI4_ICON_ID = 3;

        /// <summary>
        /// This is a float multiplier, unlike the integer constants above it.
        /// </summary>
        public const float FlyOutSpeedMultiplier = 2;
    }
}
