/*
 * For each reel, finds stacked icons that begin or end a win tape in a run shorter than their
 * minimum length. It then maps the enumeration ids next to the top or bottom visible row to that
 * icon. SetWinTapes clears the reel's map and works out how many cells each stacked icon is short
 * of MinSize at each end. SetMappedWinIndex fills the map when called for the first or last row.
 * GetNext looks ids up and returns -1 when nothing is mapped.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Plugin.Common.Slot.Slot.Slot77 {
    internal class StackedMap {
        private readonly Dictionary<uint, int>[] _stackedMaps;
        private readonly StackedInfo[][] _stackedInfo;
        private readonly DefaultGraphicsSlotParams _slotParams;

        public StackedMap(DefaultGraphicsSlotParams slotParams) {
            _slotParams = slotParams;
            _stackedInfo = new StackedInfo[slotParams.SlotColumns][];
            _stackedMaps = new Dictionary<UInt32, Int32>[slotParams.SlotColumns];

            // Throws InvalidCastException if the parameters do not implement
            // IStackedIconsSlotParams.
            var stackedParams = (IStackedIconsSlotParams)slotParams;

            // Each reel gets its own StackedInfo objects, because OutOfTop and OutOfBottom are
            // per-reel state.
            for (var reelId = 0; reelId < _stackedInfo.Length; reelId++) {
                _stackedInfo[reelId] = new StackedInfo[stackedParams.StackedIcons.Count];
                for (var stackedId = 0; stackedId < stackedParams.StackedIcons.Count; stackedId++) {
                    var iconDescr = stackedParams.StackedIcons[stackedId];
                    _stackedInfo[reelId][stackedId] = new StackedInfo(iconDescr.IconIndex, iconDescr.Length);
                }
            }
        }

        public Int32 GetNext(Int32 reel, UInt32 enumerationId) {
            int stackedIconId;
            if (_stackedMaps[reel] != null && _stackedMaps[reel].TryGetValue(enumerationId, out stackedIconId)) {
                return stackedIconId;
            }

            return -1;
        }

        public void SetWinTapes(Int32 reel, IEnumerable<Int32> tapes) {
            var winTape = tapes as int[] ?? tapes.ToArray();
            _stackedMaps[reel] = null;
            foreach (var stacked in _stackedInfo[reel]) {
                stacked.OutOfTop = 0;
                stacked.OutOfBottom = 0;
                // The win tape must not be empty. Example: MinSize 4 with a tape starting
                // [7,7,3,…] for icon 7 gives a leading run of 2, so OutOfTop becomes 2.
                if (stacked.IconId == winTape[0]) {
                    stacked.OutOfTop = Math.Max(stacked.MinSize - Count(winTape, stacked.IconId, true), 0);
                }
                if (stacked.IconId == winTape[winTape.Length - 1]) {
                    stacked.OutOfBottom = Math.Max(stacked.MinSize - Count(winTape, stacked.IconId, false), 0);
                }
            }
        }

        public void SetMappedWinIndex(Int32 reel, Int32 line, UInt32 enumerationId) {
            // When SlotRows is 1, both branches run for the same call.
            if (line == 0) {
                MapOverstack(reel, enumerationId, true);
            }
            if (line == _slotParams.SlotRows - 1) {
                MapOverstack(reel, enumerationId, false);
            }
        }

        private void MapOverstack(Int32 reel, UInt32 enumerationId, bool top) {
            var count = 0;
            // The lambda sets count as a side effect, so afterwards count holds the overhang of
            // the first entry, in StackedIcons order, that has a positive one. Only that one icon
            // gets mapped.
            var iconInfo = _stackedInfo[reel].FirstOrDefault(x => (count = top ? x.OutOfTop : x.OutOfBottom) > 0);

            if (iconInfo != null) {
                if (_stackedMaps[reel] == null) {
                    _stackedMaps[reel] = new Dictionary<UInt32, Int32>(count);
                }

                for (var i = 1; i <= count; i++) {
                    // For the top row the ids after enumerationId are mapped; for the bottom row,
                    // the ids before it. Example: top row id 100 with OutOfTop 2 maps ids 101 and
                    // 102.
                    _stackedMaps[reel][top ? enumerationId + (uint)i : enumerationId - (uint)i] = iconInfo.IconId;
                }
            }
        }

        /// <summary>
        /// Counts how long the run of icon is from the start of the tape (down true) or from its
        /// end, stopping at the first other value. For [5,5,2,5] and icon 5 this gives 2 from the
        /// start and 1 from the end.
        /// </summary>
        private static int Count(IList<int> reel, int icon, bool down) {
            var result = 0;

            for (var i = 0; i < reel.Count; i++) {
                if (reel[down ? i : reel.Count - i - 1] != icon) {
                    break;
                }
                result++;
            }

            return result;
        }

        /// <summary>
        /// MinSize comes from the IconDescr Length. OutOfTop and OutOfBottom are reset and
        /// recomputed on every SetWinTapes for their reel.
        /// </summary>
        private class StackedInfo {
            public readonly int MinSize;
            public readonly int IconId;
            public int OutOfTop;
            public int OutOfBottom;

            public StackedInfo(int iconId, int minSize) {
                MinSize = minSize;
                IconId = iconId;
            }
        }
    }
}
