/*
 * Rewrites the composite icon to icon 3 in the top or bottom row of a reel when it stands alone at
 * that edge or ends a run of exactly three from it. It also transposes reel grids. Callers
 * transform view reels directly, and transpose initial reels before and after transforming them.
 */
namespace Plugin.Common.Slot.Slot.Slot93
{
    using System.Collections.Generic;

    internal static class IconConverter
    {
        /// <summary>
        /// Needs at least four rows, and only rows 0 and 3 can change. Example: [C, X, …] sets row
        /// 0 to 3, and so does [C, C, C, X], while [C, C, X, …] stays as it is.
        /// </summary>
        public static void TransformReel(List<int> reel)
        {
            if (reel[0] == Slot93Constants.COMPOSITE_ICON_ID)
            {
                bool neighbourDiffers = reel[1] != Slot93Constants.COMPOSITE_ICON_ID;
                bool runOfThree = reel[1] == Slot93Constants.COMPOSITE_ICON_ID
                          && reel[2] == Slot93Constants.COMPOSITE_ICON_ID && reel[3] != Slot93Constants.COMPOSITE_ICON_ID;

                if (neighbourDiffers || runOfThree)
                {
                    reel[0] = 3;
                }
            }

            if (reel[3] == Slot93Constants.COMPOSITE_ICON_ID)
            {
                bool neighbourDiffers = reel[2] != Slot93Constants.COMPOSITE_ICON_ID;
                bool runOfThree = reel[2] == Slot93Constants.COMPOSITE_ICON_ID
                          && reel[1] == Slot93Constants.COMPOSITE_ICON_ID && reel[0] != Slot93Constants.COMPOSITE_ICON_ID;

                if (neighbourDiffers || runOfThree)
                {
                    reel[3] = 3;
                }
            }
        }

        public static void TransformReels(List<List<int>> reels)
        {
            if (reels == null)
            {
                return;
            }

            for (var reel = 0; reel < reels.Count; reel++)
            {
                TransformReel(reels[reel]);
            }
        }

        /// <summary>
        /// Transposes a rectangular grid, so 5 lists of 4 become 4 lists of 5. The first inner list
        /// must exist, and every inner list must be at least as long as it.
        /// </summary>
        public static List<List<int>> FlipReels(List<List<int>> reels)
        {
            var nReels = new List<List<int>>();

            for (var i = 0; i < reels[0].Count; ++i)
            {
                nReels.Add(new List<int>());

                for (var j = 0; j < reels.Count; ++j)
                {
                    nReels[i].Add(reels[j][i]);
                }
            }

            return nReels;
        }
    }
}
