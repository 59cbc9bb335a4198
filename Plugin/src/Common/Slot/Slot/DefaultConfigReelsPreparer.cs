/*
 * Turns a jagged array of reels into a list of lists by transposing it: entry i of the result
 * holds item i of every inner array, and slotParams is not used.
 */
using System.Collections.Generic;
using System.Linq;
using Plugin.Common.Slot.Slot;




namespace Plugin.Common.Slot.Slot {
    class DefaultConfigReelsPreparer : IConfigReelsPreparer {
        public List<List<int>> PrepareReels(int[][] reels, IGraphicsSlotParams slotParams) {
            return TransformSpinnedReels(reels);
        }

        protected List<List<int>> TransformSpinnedReels(int[][] reels) {
            var result = new List<List<int>>();

            // Only the shortest inner array's length is used, so [[1,2,3],[4,5]] gives
            // [[1,4],[2,5]] and the 3 is dropped. An empty outer array makes Min throw
            // InvalidOperationException.
            int lenght = reels.Min(x => x.Length);

            for (int i = 0; i < lenght; i++) {
                result.Add(reels.Select(x => x[i]).ToList());
            }
            return result;
        }
    }
}
