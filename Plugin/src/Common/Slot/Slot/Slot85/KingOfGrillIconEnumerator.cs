/*
 * Rewrites icon indices before the base enumerator stores them. Indices 11 to 18 drop by
 * TRANSFORM_OFFSET, and the two multiplier wild values become the normal wild. Win tapes and
 * initial reels pass through the same per-cell check.
 */
using System.Collections.Generic;
using System.Linq;
using ReelsEngine;
using ReelsEngine.BaseGame;

namespace Plugin.Common.Slot.Slot.Slot85
{
    class KingOfGrillIconEnumerator : DefaultIconEnumerator
    {
        public KingOfGrillIconEnumerator(int reelCount, int lineCount) : base(reelCount, lineCount)
        {

        }

        public override void SetWinTapes(int reel, IEnumerable<int> tapes)
        {
            // Copying into a new list lets cells be rewritten without touching the caller's
            // sequence.
            var winTapes = new List<int>(tapes);
            for (var i = 0; i < winTapes.Count; i++)
            {
                CherkForIconsTransformed(winTapes, i);
            }
            
            
            base.SetWinTapes(reel, winTapes.AsEnumerable());
        }

        /// <summary>
        /// For example, 15 becomes 7, and 19 or 20 become 2; any other index stays as it is.
        /// </summary>
        private static void CherkForIconsTransformed(IList<int> icons, int i)
        {
            if (KingOfGrillConstants.ICONS_TRANSFORM_TO_WILD.Contains(icons[i]))
            {
                icons[i] -= KingOfGrillConstants.TRANSFORM_OFFSET;
            }
            // преобразование ролловерных в нормальные валды
            else if (icons[i] == KingOfGrillConstants.WILD_MULTIPLIER_X2 || icons[i] == KingOfGrillConstants.WILD_MULTIPLIER_X3)
            {
                icons[i] = KingOfGrillConstants.WILD_NORMAL;
            }
        }

        /// <summary>
        /// Unlike SetWinTapes, this rewrites the caller's lists in place before passing them on.
        /// </summary>
        public override void SetInitialReels(List<List<int>> initialReels)
        {
            foreach (var c in initialReels)
            {
                for (var i = 0; i < c.Count; i++)
                {
                    CherkForIconsTransformed(c, i);
                }
            }
            
            base.SetInitialReels(initialReels);
        }
    }
}
