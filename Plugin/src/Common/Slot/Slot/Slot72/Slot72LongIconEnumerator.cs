/*
 * Supplies reel icons by enumeration index for each reel. Each lookup tries the win result first,
 * then a per-reel index-to-icon map, then the spun rows wrapped around. SetSpinedReels rebuilds
 * the map from a new result. Each GetNext then scans a window of indices ahead, writes any long
 * icon found there into the map and win tapes as numbered parts, and returns the resolved icon.
 * SetWinIndex and SetMappedWinIndex fill per-line win data. Once every line of a reel has a mapped
 * index, long win icons are extended past the win lines in the map.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot72
{
    class Slot72LongIconEnumerator : IIconEnumerator
    {
        readonly int _windowSize;
        readonly int[] _lowIcons = new int[] { 4, 5, 6, 7, 8, 9, 10 };
        /// <summary>
        /// Maps each reel's enumeration index to an icon id. A long icon cell is stored as
        /// IconIndex * 100 plus its part number, and parts fall as the index rises: an icon with
        /// IconIndex k and Length 3 at indices 4, 5, 6 holds 100k+3, 100k+2, 100k+1.
        /// </summary>
        readonly Dictionary<uint, int>[] _map;

        List<List<int>> initialReels;
        List<List<int>> spinedReels;
        List<IconDescr> longIcons;
        /// <summary>
        /// For each reel, bit i is set once line i has a mapped win index. Reaching fullReelMask
        /// triggers CorrectLongWinIcons and clears the bits.
        /// </summary>
        int[] reelMask;
        int fullReelMask;

        System.Random _iconRandomizer = new Random();

        /// <summary>
        /// For each reel, indexed by line, these hold the win icon and the enumeration index it
        /// appears at; an index counts as a win position only through mappedWinIndex.
        /// </summary>
        int[][] winTapes;
        uint[][] mappedWinIndex;

        int reelCount;
        int lineCount;

        const int _AZTEC_ICON_ID = 2;
        const int _LAST_LOW_ICON_ID = 10;
        const int _MAX_ICON_ID = 15;

        int[] _maxLongIconsIds = new int[] { 204, 1105, 1203, 1304, 1405 };
        const int _LONG_ICON_MULTIPLIER_COEFFICIENT = 100;

        public Slot72LongIconEnumerator(int reelCount, int lineCount, List<IconDescr> longIcons)
        {
            reelMask = new int[reelCount];
            // All line bits are set; for lineCount 3 this is 0b111 = 7.
            fullReelMask = (1 << lineCount) - 1;
            this.reelCount = reelCount;
            this.lineCount = lineCount;
            this.longIcons = longIcons;
            winTapes = new int[reelCount][];
            mappedWinIndex = new uint[reelCount][];
            // Each window covers the longest long icon; Max throws InvalidOperationException if
            // longIcons is empty.
            _windowSize = longIcons.Select(longIcon => longIcon.Length).Max();

            _map = new Dictionary<uint, int>[reelCount];
            for (var i = 0; i < reelCount; i++)
            {
                _map[i] = new Dictionary<uint, int>();
            }
        }

        public void SetInitialReels(List<List<int>> initialReels)
        {
            this.initialReels = initialReels;
            for (var i = 0; i < reelCount; i++)
            {
                // Lines take the rows in reverse: with lineCount 3, index 0 gets row 2 and index 2
                // gets row 0. initialReels is indexed [row][reel].
                for (int j = 0; j < lineCount; j++)
                    _map[i][(uint)j] = initialReels[lineCount - j - 1][i];
            }
        }

        public void SetSpinedReels(List<List<int>> spinedReels)
        {
            this.spinedReels = spinedReels;
            // Mappings from the previous spin are dropped before the rebuild; win tapes, mapped
            // win indices and reelMask are left as they are.
            for (int i = 0; i < _map.Length; i++)
                _map[i].Clear();

            BasicIconsMapping();
        }

        public int GetNext(int reelIndex, uint enumerationIndex)
        {
            // Mapping the window first lets the lookup below return the encoded long icon parts it
            // has just written.
            var iconsInWindow = GetIconsInWindow(reelIndex, enumerationIndex);
            MapLongIcons(reelIndex, iconsInWindow);
            var resultIcon = GetNextInternal(reelIndex, enumerationIndex);

            // A resolved id equal to _AZTEC_ICON_ID, or from 11 to 14, is never returned as is; a
            // random id from _lowIcons is returned instead, and the map is left unchanged.
            if (resultIcon == _AZTEC_ICON_ID || (resultIcon > _LAST_LOW_ICON_ID && resultIcon < _MAX_ICON_ID))
                return _lowIcons[_iconRandomizer.Next(_lowIcons.Length)];

            // For ids listed in _maxLongIconsIds, the whole long icon is renumbered upward from
            // this index, unless the index is a win position.
            if (resultIcon > 200 && Array.IndexOf(_maxLongIconsIds, resultIcon) != -1)
            {
                if (mappedWinIndex[reelIndex] == null || Array.IndexOf(mappedWinIndex[reelIndex], enumerationIndex) == -1)
                    CorrectMapIconsId(reelIndex, enumerationIndex);
            }

            return resultIcon;
        }

        public int GetInitial(int reelIndex, uint enumerationId)
        {
            return GetNext(reelIndex, enumerationId);
        }

        public void SetWinTapes(int reel, IEnumerable<int> tapes)
        {
            winTapes[reel] = tapes.ToArray();

        }

        public void SetWinIndex(int reel, int line, int winIndex)
        {
            if (winTapes[reel] == null)
                winTapes[reel] = new int[lineCount];

            winTapes[reel][line] = winIndex;
        }

        public void SetMappedWinIndex(int reel, int line, uint enumerationId)
        {
            reelMask[reel] |= 1 << line;
            if (mappedWinIndex[reel] == null)
                mappedWinIndex[reel] = new uint[lineCount];

            mappedWinIndex[reel][line] = enumerationId;

            if (_map[reel].ContainsKey(enumerationId))
            {
                var val = _map[reel][enumerationId];
                // The cell at the win index is replaced by the nearest non-long icon found
                // _windowSize rows further on.
                _map[reel][enumerationId] = GetNearestNotLongIcon(reel, enumerationId + (uint)_windowSize);
                // Lower cells keep being replaced while they continue the same long icon, each
                // holding one more than the cell above. If 10 holds 100k+1 and 9 holds 100k+2,
                // both are replaced. Decrementing past 0 wraps to uint.MaxValue.
                while (_map[reel].ContainsKey(--enumerationId))
                {
                    if (_map[reel][enumerationId] != ++val)
                        break;

                    _map[reel][enumerationId] = GetNearestNotLongIcon(reel, enumerationId + (uint)_windowSize);
                }
            }

            // This runs once per complete set of lines for a reel; the reset lets the next set of
            // lines be counted again.
            if (reelMask[reel] == fullReelMask)
            {
                reelMask[reel] = 0;
                CorrectLongWinIcons(reel);
            }
        }

        void CorrectMapIconsId(int reel, uint enumerationID)
        {
            // Dividing the stored id by 100 recovers IconIndex. Parts are then renumbered from
            // Length at this index down to 1 at index + Length - 1.
            var longIcon = longIcons.Find(icon => icon.IconIndex == _map[reel][enumerationID] / _LONG_ICON_MULTIPLIER_COEFFICIENT);
            for (int i = 0; i < longIcon.Length; i++)
                _map[reel][enumerationID + (uint)i] = longIcon.IconIndex * _LONG_ICON_MULTIPLIER_COEFFICIENT + longIcon.Length - i;
        }


        /// <summary>
        /// Returns the line whose mapped enumeration index equals the given one, along with that
        /// line's win icon, or -1 and icon 0 when no line matches.
        /// </summary>
        int TryGetWinIcon(int reelIndex, uint enumerationIndex, out int icon)
        {
            var winTapeIndex = -1;

            icon = 0;
            if (mappedWinIndex[reelIndex] != null)
                winTapeIndex = Array.FindIndex(mappedWinIndex[reelIndex], arg => arg == enumerationIndex);
            if (winTapeIndex != -1)
                icon = winTapes[reelIndex][winTapeIndex];

            return winTapeIndex;
        }

        /// <summary>
        /// Sources are tried in order of precedence: win tapes, then the map, then the spun rows.
        /// </summary>
        int GetNextInternal(int reelIndex, uint enumerationIndex)
        {
            int result;
            if (TryGetWinIcon(reelIndex, enumerationIndex, out result) != -1)
                return result;

            if (_map != null && _map[reelIndex] != null && _map[reelIndex].TryGetValue(enumerationIndex, out result))
                return result;

            // With no spin result there is nothing more to show, and the modulo below would divide
            // by zero.
            if (spinedReels == null || spinedReels.Count == 0)
                return 0;

            // Indices past the result wrap around the spun rows; a uint modulo an int is worked out
            // in long, which keeps a large uint from turning negative.
            var windowIndex = (int)(enumerationIndex % spinedReels.Count);
            // A reel beyond this row's width yields 0.
            if (reelIndex < spinedReels[windowIndex].Count)
                return spinedReels[windowIndex][reelIndex];

            return 0;
        }

        /// <summary>
        /// Entries are inserted at the front, so window[0] is the highest index (current +
        /// _windowSize - 1) and the last entry is the current index.
        /// </summary>
        List<KeyValuePair<uint, int>> GetIconsInWindow(int reelNum, uint curEnumerationIndex)
        {
            var iconsInWindow = new List<KeyValuePair<uint, int>>();
            for (var i = curEnumerationIndex; i < curEnumerationIndex + _windowSize; i++)
                iconsInWindow.Insert(0, new KeyValuePair<uint, int>(i, GetNextInternal(reelNum, i)));

            return iconsInWindow;
        }

        /// <summary>
        /// Returns true when the first Length entries, which hold the highest indices, all carry
        /// the raw IconIndex.
        /// </summary>
        bool CheckLongIcon(List<KeyValuePair<uint, int>> window, IconDescr iconDescr)
        {
            var result = true;
            for (int i = 0; i < iconDescr.Length && result; i++)
                result = window[i].Value == iconDescr.IconIndex;

            return result;
        }

        /// <summary>
        /// Without a full match, a window whose current index holds the raw IconIndex is completed
        /// by overwriting Length entries upward from it, in the list only. Reaching a win position
        /// stops this and returns false. Entries overwritten before that stay changed for the
        /// following descriptors.
        /// </summary>
        bool CheckAndCorrect(List<KeyValuePair<uint, int>> window, int reelIndex, IconDescr iconDescr)
        {
            if (CheckLongIcon(window, iconDescr))
            {
                return true;
            }

            var result = window.Last().Value == iconDescr.IconIndex;
            for (int i = 0; i < iconDescr.Length && result; i++)
            {
                int winIcon;
                if (TryGetWinIcon(reelIndex, window[window.Count - 1 - i].Key, out winIcon) == -1)
                {
                    var kp = window[window.Count - 1 - i];
                    window[window.Count - 1 - i] = new KeyValuePair<uint, int>(kp.Key, iconDescr.IconIndex);
                }
                else
                {
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// The first descriptor that matches or is completed wins. Its cells are encoded as value *
        /// 100 + i + 1 in the map and in any win tape at the same index, so part 1 lands on the
        /// highest index. A value that is not a long icon id is stored unchanged.
        /// </summary>
        void MapLongIcons(int reelIndex, List<KeyValuePair<uint, int>> window)
        {
            foreach (var iconDescr in longIcons)
            {
                if (CheckAndCorrect(window, reelIndex, iconDescr))
                {
                    for (var i = 0; i < iconDescr.Length; i++)
                    {
                        int icon;
                        if (longIcons.Exists(item => item.IconIndex == window[i].Value))
                            icon = window[i].Value * _LONG_ICON_MULTIPLIER_COEFFICIENT + i + 1;
                        else
                            icon = window[i].Value;

                        _map[reelIndex][window[i].Key] = icon;

                        int curWinIcon;
                        var winTapeIndex = TryGetWinIcon(reelIndex, window[i].Key, out curWinIcon);
                        if (winTapeIndex != -1)
                            winTapes[reelIndex][winTapeIndex] = window[i].Value * _LONG_ICON_MULTIPLIER_COEFFICIENT + i + 1;
                    }

                    break;
                }
            }
        }

        bool IsLongIcon(int icon)
        {
            return longIcons.Exists(item => item.IconIndex == icon);
        }

        /// <summary>
        /// Walks forward through the spun rows, wrapping modulo their count, and returns the first
        /// icon on this reel that is not a long icon. It returns only once it finds one.
        /// </summary>
        int GetNearestNotLongIcon(int reelIndex, uint enumerationIndex)
        {
            int iconIndex;
            do
            {
                iconIndex = (int)(enumerationIndex % spinedReels.Count);
                enumerationIndex++;
            }
            while (IsLongIcon(spinedReels[iconIndex][reelIndex]));

            return spinedReels[iconIndex][reelIndex];
        }

        /// <summary>
        /// For each long icon, the tail runs before the head.
        /// </summary>
        void CorrectLongWinIcons(int reel)
        {
            for (int i = 0; i < longIcons.Count; i++)
            {
                CheckAndCorrectTailLongWinIcon(reel, longIcons[i]);
                CheckAndCorrectHeadLongWinIcon(reel, longIcons[i]);
            }
        }

        /// <summary>
        /// Counts win lines carrying the raw IconIndex from the last line downward. The Length -
        /// count cells just below the last line's index are set to the raw id, which GetNext
        /// encodes when it reads them.
        /// </summary>
        void CheckAndCorrectHeadLongWinIcon(int reel, IconDescr iconDescr)
        {
            var countWildIcons = 0;
            for (int i = lineCount - 1; i >= 0; i--)
            {
                if (winTapes[reel][i] != iconDescr.IconIndex)
                    break;
                countWildIcons++;
            }

            // Example: Length 3 with 4 matching lines leaves count 1, so 2 cells are filled; with
            // 2 matching lines, 1 cell is filled.
            if (countWildIcons > iconDescr.Length)
                countWildIcons -= iconDescr.Length;

            if (countWildIcons > 0)
            {
                var startIndex = mappedWinIndex[reel][lineCount - 1];
                var additionalMappedIconsCount = 0;

                for (uint j = 0; j < iconDescr.Length - countWildIcons; j++)
                {
                    if (_map[reel].ContainsKey(startIndex - j - 1))
                    {
                        for (int i = 0; i < longIcons.Count; i++)
                        {
                            // Overwriting part 1 of another long icon leaves its Length -
                            // (remaining - j) lower cells below the filled range, and that count
                            // is kept so they can be replaced.
                            if (_map[reel][startIndex - j - 1] == longIcons[i].IconIndex * _LONG_ICON_MULTIPLIER_COEFFICIENT + 1)
                            {
                                additionalMappedIconsCount = longIcons[i].Length - (iconDescr.Length - countWildIcons - (int)j);
                                break;
                            }
                        }
                    }

                    _map[reel][startIndex - j - 1] = iconDescr.IconIndex;
                }

                if (additionalMappedIconsCount > 0)
                {
                    for (uint j = 0; j < additionalMappedIconsCount; j++)
                        _map[reel][startIndex - (uint)(iconDescr.Length - countWildIcons) - j - 1] = GetNearestNotLongIcon(reel, startIndex + j);
                }
            }
        }

        void CheckAndCorrectTailLongWinIcon(int reel, IconDescr iconDescr)
        {
            var countWildIcons = 0;
            for (int i = 0; i < lineCount; i++)
            {
                if (winTapes[reel][i] != iconDescr.IconIndex)
                    break;
                countWildIcons++;
            }

            if (countWildIcons > iconDescr.Length)
                countWildIcons -= iconDescr.Length;

            if (countWildIcons > 0)
            {
                var startIndex = mappedWinIndex[reel][0];
                for (uint j = 0; j < iconDescr.Length - countWildIcons; j++)
                    _map[reel][startIndex + j + 1] = iconDescr.IconIndex;
            }
        }

        /// <summary>
        /// Maps at most the first 10 rows (_LAST_LOW_ICON_ID) per reel. A long icon at row j fills
        /// Length indices starting at j with parts Length down to 1, and the rows it covers are
        /// skipped.
        /// </summary>
        void BasicIconsMapping()
        {
            for (int i = 0; i < reelCount; i++)
            {
                var mappingIconCount = spinedReels.Count;

                if (mappingIconCount > _LAST_LOW_ICON_ID)
                    mappingIconCount = _LAST_LOW_ICON_ID;

                for (int j = 0; j < mappingIconCount; j++)
                {
                    if (longIcons.Exists(icon => icon.IconIndex == spinedReels[j][i]))
                    {
                        var longIcon = longIcons.First(icon => icon.IconIndex == spinedReels[j][i]);
                        var offset = 0;
                        for (var icn = longIcon.Length; icn > 0; icn--)
                        {
                            _map[i][(uint)(j + offset)] = spinedReels[j][i] * _LONG_ICON_MULTIPLIER_COEFFICIENT + icn;
                            offset++;
                        }
                        // Example: Length 3 at row 2 writes indices 2, 3 and 4, and the next row
                        // read is 5. A long icon near the cap can write indices beyond it.
                        j += offset - 1;
                    }
                    else
                    {
                        _map[i][(uint)j] = spinedReels[j][i];
                    }
                }
            }
        }
    }
}
