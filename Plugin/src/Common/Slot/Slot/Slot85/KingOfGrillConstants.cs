/*
 * Holds the icon indices, animation indices and pattern names shared by the Slot85 classes. The
 * icon enumerator uses the transform list, the offset and the wild values to rewrite reel icons
 * before they are stored.
 */
using System.Collections.Generic;
using System.Linq;
using ReelsEngine.BaseGame;

namespace Plugin.Common.Slot.Slot.Slot85
{
    class KingOfGrillConstants
    {
        /// <summary>
        /// Covers the eight indices 11 through 18. The enumerator subtracts TRANSFORM_OFFSET from
        /// each of them, so 11 becomes 3 and 18 becomes 10.
        /// </summary>
        public static readonly List<int> ICONS_TRANSFORM_TO_WILD = Enumerable.Range(11, 8).ToList();

        public const int GRILL_ICON_INDEX = 21;
        public const int BOOM_ANIMATION_INDEX = 23;
        public const int GRILL_MASTER_ANIMATION_INDEX = 24;

        public const int WILD_NORMAL = 2;

        public const int WILD_MULTIPLIER_X2 = 19;
        public const int WILD_MULTIPLIER_X3 = 20;
        public const int WILD_CATCH_X2 = 25;
        public const int WILD_CATCH_X3 = 26;

        public const int TRANSFORM_OFFSET = 8;

        public const string ROCKET_PATTERN = "rocket";
        public const string SAUSAGE_PATTERN = "sausage";
        public const string STEAK_PATTERN = "steak";
        public const string STATIC_PATTERN = "static";
    }
}
