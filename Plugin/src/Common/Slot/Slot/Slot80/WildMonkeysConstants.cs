/*
 * Icon ids, free-spin mode ids, offsets and scene names shared by the WildMonkeys classes.
 */
using System.Collections.Generic;

namespace Plugin.Common.Slot.Slot.Slot80
{
    internal class WildMonkeysConstants
    {
        /// <summary>
        /// The icon enumerator replaces this id with a random low icon, and the banana peel
        /// animation looks for it on the visible reels.
        /// </summary>
        public const int BANANA_PEEL_WILD_INDEX = 19;
        public const int BONUS_ICON_INDEX = 1;

        public const int GOLD_ICON_INDEX = 99;
        public const string GOLD_ICON_NAME = "icon_gold";

        public const int BANANA_PEEL_FREESPINS_ID = 1;
        public const int SILLY_MONKEY_FREESPINS_ID = 2;

        public static readonly List<int> TRANSFORM_TO_WILD_ICONS_INDEXES = new List<int> { 15, 16, 17, 18 };
        public static readonly List<int> SURPRISE_ICONS_INDEXES = new List<int> { 11, 12, 13, 14 };

        public const int SURPRISE_ICONS_OFFSET = 8;
        /// <summary>
        /// The action plan builder adds this to surprise ids 11..14, giving 20..23.
        /// </summary>
        public const int SURPRISE_WILDS_OFFSET = 9;
        public const string SURPRISE_ICON_ANIMATION = "feature";

        public const string FEATURES_SCENE_NAME = "slot/features/scene.object";
    }
}
