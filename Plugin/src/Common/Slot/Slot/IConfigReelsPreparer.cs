/*
 * Declares conversion of jagged reel arrays, using slot parameters, into nested integer lists.
 */
using System.Collections.Generic;

namespace Plugin.Common.Slot.Slot
{
    interface IConfigReelsPreparer
    {
        List<List<int>> PrepareReels(int[][] reels, IGraphicsSlotParams slotParams);
    }
}
