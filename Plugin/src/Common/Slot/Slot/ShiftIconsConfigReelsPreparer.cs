/*
 * Builds a starting reel grid by rotating each reel strip by a random amount and reading it row by
 * row. When super symbols are configured, each rotation is first adjusted by GetSymbolShift.
 */
using System.Collections.Generic;
using System.Linq;

namespace Plugin.Common.Slot.Slot
{
    internal class ShiftIconsConfigReelsPreparer : IConfigReelsPreparer
    {
        public List<List<int>> PrepareReels(int[][] reels, IGraphicsSlotParams slotParams)
        {
            int[] shifts = new int[slotParams.SlotColumns];
            var random = new System.Random();
            for (int index = 0; index < shifts.Length; ++index)
            {
                // Random.Next excludes its upper bound, so a shift ranges from 0 to the strip
                // length minus 2. shifts has SlotColumns entries and is indexed by reel here and
                // below, so SlotColumns must equal reels.Length.
                shifts[index] = random.Next(0, reels[index].Length - 1);
                if (slotParams.SuperSymbols != null && slotParams.SuperSymbols.Count > 0)
                    shifts[index] = GetSymbolShift(slotParams.SuperSymbols.Select(symbol => symbol.Index).ToList(), reels[index], shifts[index]);
            }
            int lineCount = reels[0].Length;
            int reelCount = reels.Length;
            var list = new List<List<int>>(lineCount);
            for (int line = 0; line < lineCount; ++line)
            {
                var row = new List<int>(reelCount);
                for (int reel = 0; reel < reelCount; ++reel)
                {
                    int position = (line + shifts[reel]) % reels[reel].Length;
                    int symbol = reels[reel][position];
                    row.Add(symbol);
                }
                list.Add(row);
            }
            return list;
        }

        /// <summary>Если первый символ удволя - сдвигаем лист.</summary>
        private int GetSymbolShift(IList<int> symbols, IList<int> reel, int shift)
        {
            var reelCount = reel.Count;
            for (int i = 0; i < reelCount; i ++)
            {
                // Returns the index after the first pair that is not two equal super symbols. For
                // example, shift 3 with reel[3]=5 and reel[4]=7 returns 4; if every pair matches,
                // the result is 0.
                int compareIndex = (i + shift)%reelCount;
                int nextCompareIndex = (i + shift + 1) % reelCount;
                if ((!symbols.Contains(reel[compareIndex]) && !symbols.Contains(reel[nextCompareIndex])) ||
                    (reel[compareIndex] != reel[nextCompareIndex]))
                {
                    return nextCompareIndex;
                }
            }
            return 0;
        }
    }
}
