/*
 * Holds the fixed numbers for this slot: icon id ranges, the offsets that map special icon ids
 * back to regular ones, anticipation limits, animation timings and a list of icon ids.
 */
using System.Collections.Generic;

namespace Plugin.Common.Slot.Slot.Slot88
{
    internal class Slot88Constants
    {
        public static readonly string PARTICLES_ANIMATION_ID = "particles";
        public static readonly string ANIMATION_ID = "anim";

        public const int MIN_LOW_ICON_ID = 6;
        public const int EMPTY_ICON_ID = 13;
        public const int STICKY_HORSE_ID_DURING_FREE_SPINS = 14;
        public const int SIMPLE_HORSE_ID_DURING_FREE_SPINS = 15;

        /// <summary>
        /// Subtracted from ids 17 to 27 in CorrectIconId, so 20 becomes 5.
        /// </summary>
        public const int CORRECT_SIMPLE_ICON_VALUE = 15;
        public const int MAX_SIMPLE_ICON_ID = 16;
        public const int STICKY_ICON_ID = 17;

        public const int MAX_BUTTERFLY_TRANSFORM_ID = 27;
        public const int MIN_BUTTERFLY_TRANSFORM_ID_TO_HORSE = 28;
        public const int MAX_BUTTERFLY_TRANSFORM_ID_TO_HORSE = 29;
        public const int MIN_BUTTERFLY_TRANSFORM_ID_TO_HORSE_BY_FREE_SPINS = 30;
        public const int MAX_BUTTERFLY_TRANSFORM_ID_TO_HORSE_BY_FREE_SPINS = 31;

        /// <summary>
        /// Subtracted from ids 28 and 29 in CorrectIconId, giving 0 and 1.
        /// </summary>
        public const int CORRECT_HORSE_ICONS_VALUE = 28;
        public const int CORRECT_HORSE_ICONS_VALUE_DURING_FREE_SPINS = 30;

        /// <summary>
        /// At reel index 3, the anticipation plan ends anticipation when the count is below
        /// MinIconsForWin[0] minus this value.
        /// </summary>
        public const int MAX_WIN_ICONS_PER_LAST_REEL = 4;
        public const int LAST_POSSIBLE_FOR_WIN_REEL_INDEX = 3;

        /// <summary>
        /// Time before the end of the icon animation at which the butterfly substitution happens.
        /// </summary>
        public const float WAIT_ANIMATION_DURATION = 1100f;
        public const float EXTRA_HORSE_ANIMATION_DELAY = 150f;

        public const float FLY_EXTRA_FREE_SPIN_TIME = 700f;
        public const float EXTRA_FREE_SPIN_PAUSE_DURATION = 1500f;

        public static readonly List<int> PRIORITIZED_DRAW_ORDER_ICONS = new List<int>
        {
            0,
            1,
            Slot88Constants.STICKY_HORSE_ID_DURING_FREE_SPINS,
            Slot88Constants.SIMPLE_HORSE_ID_DURING_FREE_SPINS
        };
    }
}
