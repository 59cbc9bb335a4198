/*
 * Places doubled wild icons, which span two adjacent reels. GetIconIndex pairs such icons on
 * neighbouring reels. The left half becomes a different icon and the right half is hidden.
 * GetIconPosition gives the row offset for wilds of a given size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ReelsEngine;
namespace Plugin.Common.Slot
{
    public class Slot45WildEnumerator : IWildEnumerator
    {
        /// <summary>
        /// Icons 13 and 14 are the two-reel icons.
        /// </summary>
        private readonly List<int> DoubledIcons = new List<int>{13, 14};

        public Slot45WildEnumerator(int wildSize)
        {
            WildSize = wildSize;
        }

        public int WildSize { get; private set; }

        public int GetIconPosition(int lineIndex, int wildCount)
        {
            if (lineIndex < 1)
            {
                return -(WildSize - wildCount);
            }

            return WildSize - wildCount + 1;
        }

        public int GetIconIndex(int icon, int reelIndex, List<List<int>> viewReels)
        {

            if (DoubledIcons.Contains(icon))
            {
                // Counts the reels up to this one that hold a double icon in this view. An odd
                // count looks right for a partner, an even count looks left.
                var wildCounter = viewReels.Take(reelIndex + 1).Count(reel => reel.Exists(p => DoubledIcons.Contains(p)));

                // Only the first row holding this icon is used for pairing.
                var currentReelDoubled = viewReels[reelIndex].FindAll(p => DoubledIcons.Contains(p));
                var currentReelIconIndex = viewReels[reelIndex].FindIndex(p => p == icon);

                // A pair needs the next reel to hold a doubled icon on the same row, with the same
                // count of doubled icons. If the next reel has none, FirstOrDefault gives 0, which
                // is not a doubled icon, so the check fails.
                if (reelIndex < viewReels.Count - 1 && wildCounter%2 > 0)
                {
                    var nextReelDoubled = viewReels[reelIndex + 1].FindAll(p => DoubledIcons.Contains(p));
                    var nextReelIcon = nextReelDoubled.FirstOrDefault();
                    var nextReelIconIndex = viewReels[reelIndex + 1].FindIndex(p => p == nextReelIcon);
                    if (DoubledIcons.Contains(nextReelIcon)
                        && currentReelIconIndex == nextReelIconIndex
                        && currentReelDoubled.Count == nextReelDoubled.Count)
                    {
                        // The left half maps 13 to 15 and 14 to 16. If only reels 1 and 2 hold 13
                        // on row 1, reel 1 counts 1, odd, and returns 15.
                        return icon + 2;
                    }
                }

                if (reelIndex > 0 && wildCounter%2 == 0)
                {
                    var prevReelDoubled = viewReels[reelIndex - 1].FindAll(p => DoubledIcons.Contains(p));
                    var prevReelIcon = prevReelDoubled.FirstOrDefault();
                    var prevReelIconIndex = viewReels[reelIndex - 1].FindIndex(p => p == prevReelIcon);

                    if (DoubledIcons.Contains(prevReelDoubled.FirstOrDefault()) 
                        && currentReelIconIndex == prevReelIconIndex
                        && currentReelDoubled.Count == prevReelDoubled.Count)
                    {
                        // In that example reel 2 counts 2, even, matches reel 1 and returns -1, so
                        // the pair is drawn once from the left.
                        return -1;
                    }
                }
            }

            return icon;
        }
    }
}
