/*
 * Supplies an icon for each reel and enumeration index. Mapped entries are checked first:
 * mappedWinIndex holds, per reel and line, the enumeration index at which that line's winTapes
 * value must appear. Otherwise icons cycle through the spun rows, while GetInitial reads the
 * starting rows without wrapping.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ReelsEngine
{
    public class DefaultIconEnumerator
        : IIconEnumerator
    {
        #region Properties
        private List<List<int>> initialReels;
        protected List<List<int>> spinedReels;

        protected int[][] winTapes;
        protected uint[][] mappedWinIndex;
        protected int reelCount;
        protected int lineCount;

        #endregion

        public DefaultIconEnumerator(int reelCount, int lineCount)
        {
            this.reelCount = reelCount;
            this.lineCount = lineCount;

            winTapes = new int[reelCount][];
            mappedWinIndex = new uint[reelCount][];
        }

        #region Methods

        public virtual void SetInitialReels(List<List<int>> initialReels)
        {
            this.initialReels = initialReels;
        }

        public virtual void SetSpinedReels(List<List<int>> spinedReels)
        {
            this.spinedReels = spinedReels;
        }

        public virtual int GetNext(int reelIndex, uint enumerationIndex)
        {
            if (spinedReels.Count > 0)
            {
                var indexInMappedWins = -1;
                if (mappedWinIndex[reelIndex] != null)
                {
                    // A freshly allocated row holds zeros, so enumeration index 0 also matches
                    // lines not yet set.
                    indexInMappedWins = Array.FindIndex(mappedWinIndex[reelIndex], arg => arg == enumerationIndex);
                }

                // Example: mappedWinIndex[reel] = {5, 9, 12} and enumerationIndex 9 give position
                // 1, so winTapes[reel][1] is returned.
                if (indexInMappedWins != -1)
                {
                    return winTapes[reelIndex][indexInMappedWins];
                }

                // Rows are picked by enumeration and columns by reel. With 3 rows,
                // enumerationIndex 7 selects row 1, then the reel's column; a row too short for
                // the reel yields 0.
                var modReelIndex = (int)(enumerationIndex % spinedReels.Count);
                if(reelIndex < spinedReels[modReelIndex].Count)
                    return spinedReels[modReelIndex][reelIndex];
            }

            return 0;
        }

        public int GetInitial(int reelIndex, uint enumerationIndex)
        {
            int realIndex = (int)enumerationIndex;

            // There is no wrap here: an enumeration index past the initial rows gives 0.
            if (realIndex < initialReels.Count && reelIndex < initialReels[realIndex].Count)
            {
                return initialReels[realIndex][reelIndex];
            }

            return 0;
        }

        public IEnumerable<IEnumerable<int>> WinTapes
        {
            get { return winTapes; }
            set
            {
                int index = 0;
                // Entries go to reels 0, 1, 2 in order; more entries than reels throw from the
                // array index.
                foreach (var r in value)
                {
                    SetWinTapes(index++, r);
                }
            }
        }

        public virtual void SetWinTapes(int reel, IEnumerable<int> tapes)
        {
            winTapes[reel] = tapes.ToArray();
        }

        public void SetWinIndex(int reel, int line, int winIndex)
        {
            if (winTapes[reel] == null)
            {
                winTapes[reel] = new int[lineCount];
            }

            winTapes[reel][line] = winIndex;
        }

        public virtual void SetMappedWinIndex(int reel, int line, uint enumerationId)
        {
            if (mappedWinIndex[reel] == null)
            {
                mappedWinIndex[reel] = new uint[lineCount];
            }

            mappedWinIndex[reel][line] = enumerationId;
        }
        #endregion
    }
}
