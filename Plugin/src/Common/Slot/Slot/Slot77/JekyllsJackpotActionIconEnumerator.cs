/*
 * Wraps a base icon enumerator and puts stacked-icon overrides from a StackedMap in front of it.
 * Before initial reels are passed on, every FastCashId in them is replaced with SimpleWildId. Win
 * tapes and mapped win indexes go to both the base enumerator and the stacked map. GetNext asks
 * the stacked map first and falls back to the base enumerator only when the map returns a negative
 * value. For a reel, SetWinTapes has to come before SetMappedWinIndex, and both before GetNext,
 * for stacked ids to show up.
 */
using System.Collections.Generic;
using System.Linq;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot77 {
    internal class JekyllsJackpotActionIconEnumerator : IIconEnumerator {
        private readonly IIconEnumerator _baseEnumerator;
        private readonly JekyllsJackpotGraphicsSlotParams _slotParams;
        private readonly StackedMap _stackedMap;

        public JekyllsJackpotActionIconEnumerator(IIconEnumerator baseEnumerator, JekyllsJackpotGraphicsSlotParams slotParams) {
            _baseEnumerator = baseEnumerator;
            _slotParams = slotParams;
            _stackedMap = new StackedMap(slotParams);
        }

        public void SetInitialReels(List<List<int>> initialReels) {
            for (var reelId = 0; reelId < initialReels.Count; reelId++) {
                for (var row = 0; row < initialReels[reelId].Count; row++) {
                    // The caller's lists are changed in place, so after this call they hold
                    // SimpleWildId where FastCashId was.
                    if (initialReels[reelId][row] == _slotParams.FastCashId) {
                        initialReels[reelId][row] = _slotParams.SimpleWildId;
                    }
                }
            }
            
            _baseEnumerator.SetInitialReels(initialReels);
        }

        public void SetSpinedReels(List<List<int>> spinedReels) {
            _baseEnumerator.SetSpinedReels(spinedReels);
        }

        public void SetWinIndex(int reel, int line, int winIndex) {
            _baseEnumerator.SetWinIndex(reel, line, winIndex);
        }

        public int GetInitial(int reel, uint enumerationId) {
            return _baseEnumerator.GetInitial(reel, enumerationId);
        }

        public int GetNext(int reel, uint enumerationId) {
            // StackedMap returns -1 when it has no stacked icon for this enumeration id, so any id
            // of zero or more wins over the base enumerator.
            var stackedIconId = _stackedMap.GetNext(reel, enumerationId);
            if (stackedIconId >= 0) {
                return stackedIconId;
            }

            return _baseEnumerator.GetNext(reel, enumerationId);
        }

        public void SetWinTapes(int reel, IEnumerable<int> tapes) {
            // The sequence is turned into an array once, so both receivers get the same values and
            // a lazy sequence is not enumerated twice. An int[] is passed through as it is.
            var winTape = tapes as int[] ?? tapes.ToArray();
            _baseEnumerator.SetWinTapes(reel, winTape);
            _stackedMap.SetWinTapes(reel, winTape);
        }

        public void SetMappedWinIndex(int reel, int line, uint enumerationId) {
            _baseEnumerator.SetMappedWinIndex(reel, line, enumerationId);
            _stackedMap.SetMappedWinIndex(reel, line, enumerationId);
        }
    }
}
