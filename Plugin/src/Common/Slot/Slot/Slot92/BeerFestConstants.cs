/*
 * Icon index constants for the BeerFest slot. For the random and cloning pairs,
 * BeerFestIconEnumerator.SetWinTapes rewrites Item2 to Item1; for example, 27 becomes 7.
 */
using System;
using System.Collections.Generic;

namespace Plugin.Common.Slot.Slot.Slot92
{
    public class BeerFestConstants
    {
        public static readonly Tuple<int, int> RANDOM_WILD_ICONS = new Tuple<int, int>(7, 27);

        public static readonly Tuple<int, int> ORDINARY_WILD_ICONS = new Tuple<int, int>(3, 13);

        public static readonly Tuple<int, int> CLONING_WILD_ICONS = new Tuple<int, int>(4, 14);

        public static readonly Tuple<int, int> STICKY_WILD_ICONS = new Tuple<int, int>(5, 15);

        /// <summary>
        /// SetWinTapes picks a random replacement from this pool for tape values above
        /// MAX_ICON_INDEX.
        /// </summary>
        public static readonly List<int> ORDINARY_ICONS_INDEXES = new List<int>() { 8, 9, 10, 11, 12 };

        public const int MAX_ICON_INDEX = 15;

        public const int STICKY_TRANSFORMATION_INDEX = 29;

        public const int ORDINARY_WILD_INDEX = 2;
    }
}
