/*
 * Icon index constants for this slot. Some indices have two names: 14 is both MysteryCrabIcon and
 * WildMysteryIcon, and 15 is both StickyWildIcon and MysteryWhaleIcon.
 */
using System.Collections.Generic;
using System.Linq;

namespace Plugin.Common.Slot.Slot.Slot101
{
    #region usings

    #endregion

    internal class MobyDickConstants
    {
        public const int DoubloonIcon = 13;
        public const int MysteryCrabIcon = 14;
        public const int WildMysteryIcon = 14;
        public const int StickyWildIcon = 15;
        public const int MysteryWhaleIcon = 15;
        public const int RotationFirstDoubloonIcon = 17;
        public const int RotationSecondDoubloonIcon = 18;
        public const int FreeSpinsWildWhaleIcon = 16;
        public const int FreeSpinsWildStaticIcon = 23;
        public const int OrdinaryWhaleIcon = 3;
        /// <summary>
        /// Enumerable.Range(7, 5) yields the five indices 7, 8, 9, 10 and 11.
        /// </summary>
        public static readonly List<int> LowIcons = Enumerable.Range(7, 5).ToList();
    }
}
