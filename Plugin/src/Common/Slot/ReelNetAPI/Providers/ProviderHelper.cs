/*
 * Reorders a reel grid from reel-by-reel lists into row-by-row lists, so that a grid of 2 reels
 * with 3 icons each, [[1,2,3],[4,5,6]], becomes [[1,4],[2,5],[3,6]].
 */
using System.Collections.Generic;

namespace Plugin.Common.Slot.ReelNetAPI.Providers
{
    internal static class ProviderHelper
    {
        #region Api
        public static List<List<int>> FlipReels(List<List<int>> reels)
        {
            var flippedReels = new List<List<int>>();
            // The row count comes from the first reel, so the outer list must not be empty and
            // every reel needs at least that many icons.
            for (var icon = 0; icon < reels[0].Count; icon++)
            {
                flippedReels.Add(new List<int>());
                for (var reel = 0; reel < reels.Count; reel++)
                {
                    flippedReels[icon].Add(reels[reel][icon]);
                }
            }
            return flippedReels;
        }
        #endregion
    }
}
