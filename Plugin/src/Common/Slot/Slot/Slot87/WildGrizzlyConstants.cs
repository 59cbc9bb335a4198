/*
 * Holds shared values only: an offset of 11 and the icon indexes 14 through 22 listed under
 * DubleIcons.
 */
using System.Collections.Generic;

namespace Plugin.Common.Slot.Slot.Slot87
{
    class WildGrizzlyConstants
    {
        public const int DubleIconsOffset = 11;

        public static readonly List<int> DubleIcons = new List<int>()
        {
            14,

            15,

            16,

            17,

            18,

            19,

            20,

            21,

            22,
        };
    }
}
