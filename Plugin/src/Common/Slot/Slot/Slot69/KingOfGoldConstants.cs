/*
 * Icon indexes that the gold feature animates and reindexes.
 */
using System.Collections.Generic;

namespace Plugin.Common.Slot.Slot.Slot69
{
    class KingOfGoldConstants
    {
        public static readonly List<int> IconsToBecomeWild = new List<int> { 13, 14, 15, 16 };
    }
}
