using System;
using System.Collections.Generic;
using System.Linq;

namespace ReelsEngine
{
    /// <summary>
    /// An icon enumerator for reels with long icons (one reel wide, Length cells tall). A run of a
    /// long icon becomes one long icon per Length cells, numbered from its top cell down:
    /// IconIndex * 100 + 1, + 2 and so on; the icon models draw the whole icon from the top cell.
    /// A run too short for a whole icon keeps the plain index.
    /// </summary>
    public class LongIconEnumerator : DefaultIconEnumerator
    {
        protected readonly List<IconDescr> longIcons;

        private readonly TallIconRuns _runs;
        // Per reel, the cells of a long icon cut off at the top of the win tape, from the cell just
        // above the top line upward.
        private readonly int[][] _overflow;

        public LongIconEnumerator(int reelCount, int lineCount, List<IconDescr> longIcons)
            : base(reelCount, lineCount)
        {
            this.longIcons = longIcons ?? new List<IconDescr>();
            _overflow = new int[reelCount][];
            _runs = new TallIconRuns(LengthOf, (icon, part) => icon * 100 + part + 1, (reel, icon) => icon);
        }

        public override void SetInitialReels(List<List<int>> initialReels)
        {
            base.SetInitialReels(_runs.MapLines(initialReels, reelCount, false));
        }

        public override void SetSpinedReels(List<List<int>> spinedReels)
        {
            base.SetSpinedReels(_runs.MapLines(spinedReels, reelCount, true));
        }

        /// <summary>
        /// The tape runs from the top line down.
        /// </summary>
        public override void SetWinTapes(int reel, IEnumerable<int> tapes)
        {
            var column = tapes.ToArray();
            Array.Reverse(column);
            _overflow[reel] = _runs.MapColumn(reel, column, false);
            Array.Reverse(column);
            base.SetWinTapes(reel, column);
        }

        public override int GetNext(int reelIndex, uint enumerationIndex)
        {
            var overflow = _overflow[reelIndex];
            if (overflow != null && mappedWinIndex[reelIndex] != null)
            {
                var top = mappedWinIndex[reelIndex][0];
                if (enumerationIndex > top && enumerationIndex - top <= overflow.Length)
                {
                    return overflow[enumerationIndex - top - 1];
                }
            }
            return base.GetNext(reelIndex, enumerationIndex);
        }

        private int LengthOf(int icon)
        {
            var longIcon = longIcons.FirstOrDefault(i => i.IconIndex == icon);
            return longIcon != null ? longIcon.Length : 1;
        }
    }
}
