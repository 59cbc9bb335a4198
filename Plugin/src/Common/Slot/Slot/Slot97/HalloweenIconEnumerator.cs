using System;
using System.Collections.Generic;
using System.Linq;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot97
{
    internal class HalloweenIconEnumerator : IIconEnumerator
    {
        private readonly int _lineCount;

        private readonly MappedReels _mappedReels;
        private readonly List<Symbol> _longIcons;
        private readonly List<int> _simpleIcons;

        private SpinedReels _spinedReels;
        /// <summary>
        /// Per reel, holds the rewritten view tape with the enumeration index of each line, plus
        /// the overflow cells with their own enumeration indexes.
        /// </summary>
        private class MappedReels
        {
            private readonly int _lineCount;

            private readonly int[][] _reels;
            private readonly uint[][] _enumerationIndexes;
            private readonly int[][] _overflow;
            private readonly uint[][] _additionalIndexes;

            private readonly List<Symbol> _longIcons;

            public MappedReels(int reelCount, int lineCount, List<Symbol> longIcons)
            {
                _longIcons = longIcons;
                _lineCount = lineCount;
                _reels = new int[reelCount][];
                _enumerationIndexes = new uint[reelCount][];
                _overflow = new int[reelCount][];
                _additionalIndexes = new uint[reelCount][];
            }

            /// <summary>
            /// Line indexes are searched first, then overflow indexes; int.MinValue tells callers
            /// the index is not mapped.
            /// </summary>
            public int this[int reel, uint enumerationIndex]
            {
                get
                {
                    if (_enumerationIndexes[reel] != null)
                    {
                        var index = Array.IndexOf(_enumerationIndexes[reel], enumerationIndex);

                        if (index >= 0)
                        {
                            return _reels[reel][index];
                        }
                    }

                    if (_additionalIndexes[reel] != null)
                    {
                        var index = Array.IndexOf(_additionalIndexes[reel], enumerationIndex);
                        if (index >= 0)
                        {
                            return _overflow[reel][index];
                        }
                    }

                    return int.MinValue;
                }
            }

            public int GetOverflow(int reel)
            {
                if (_overflow[reel] == null)
                {
                    return 0;
                }

                return _overflow[reel].Length;
            }

            /// <summary>
            /// The tape is rewritten in place and that same array is stored. Overflow and its
            /// indexes are cleared first so a new tape never reuses the previous one's, while line
            /// indexes are kept until later MapEnumerationIndex calls overwrite them.
            /// </summary>
            public void MapViewReel(int reel, int[] tape)
            {
                _overflow[reel] = null;
                _additionalIndexes[reel] = null;
                foreach (var icon in _longIcons)
                {
                    for (var index = Array.IndexOf(tape, icon.Index); index != -1;)
                    {
                        var overflow = MapSymbol(tape, index, icon);

                        var repeated = index + icon.Height;
                        if (overflow != null)
                        {
                            _overflow[reel] = overflow;
                            // When the head was cut off, only Height minus the overflow cells lie
                            // on the tape, so the next search starts right after them; for
                            // example, Height 3 with an overflow of length 1 resumes two cells
                            // later.
                            repeated = index + icon.Height - overflow.Length;
                        }

                        // Searching for this icon stops once the resume point passes the end of
                        // the tape.
                        index = repeated < tape.Length ? Array.IndexOf(tape, icon.Index, repeated) : -1;
                    }
                }

                _reels[reel] = tape;
            }

            /// <summary>
            /// Records which enumeration index a line shows; the line array is created on first use
            /// with one slot per line.
            /// </summary>
            public void MapEnumerationIndex(int reel, int line, uint enumerationIndex)
            {
                if (_enumerationIndexes[reel] == null)
                {
                    _enumerationIndexes[reel] = new uint[_lineCount];
                }

                _enumerationIndexes[reel][line] = enumerationIndex;

                // Overflow indexes are built once per mapped tape, from the first line mapped
                // after MapViewReel, and are reset only by the next MapViewReel.
                if (_overflow[reel] != null && _additionalIndexes[reel] == null)
                {
                    var length = _overflow[reel].Length;

                    _additionalIndexes[reel] = new uint[length];

                    for (int i = 0; i < length; i++)
                    {
                        _additionalIndexes[reel][i] = enumerationIndex + (uint)(length + line - i);
                        
                    }
                }
            }

            /// <summary>
            /// Length of the run of value starting at index, stopping at the first other value or
            /// at the end of the tape.
            /// </summary>
            private static int GetRepeatingCount(int[] array, int index, int value)
            {
                var count = 0;
                for (var i = index; i < array.Length; i++)
                {
                    if (array[i] != value)
                    {
                        break;
                    }

                    count++;
                }

                return count;
            }

            /// <summary>
            /// A symbol at the top showing fewer cells than its height returns the missing cells as
            /// overflow and renumbers the visible ones to continue it: height 3 with 1 visible cell
            /// gives overflow [complex, -1] and tape[0] = -2. Otherwise the head gets the complex
            /// index, the following cells get -1, -2 … cut at the end of the tape, and null is
            /// returned.
            /// </summary>
            private static int[] MapSymbol(int[] array, int index, Symbol icon, bool resize = false)
            {
                var repeatingCount = GetRepeatingCount(array, index, icon.Index);
                if (index == 0 && icon.Height > repeatingCount)
                {
                    var overflowArray = new int[icon.Height - repeatingCount];

                    overflowArray[0] = icon.ComplexIndex;

                    for (var i = 1; i < overflowArray.Length; i++)
                    {
                        overflowArray[i] = -i;
                    }

                    for (var i = 0; i < repeatingCount; i++)
                    {
                        array[i] = -(icon.Height - repeatingCount + i);
                    }

                    return overflowArray;
                }

                if (index + icon.Height > array.Length && resize)
                {
                    Array.Resize(ref array, index + icon.Height);
                }

                array[index] = icon.ComplexIndex;

                for (var i = 1; i < icon.Height && index + i < array.Length; i++)
                {
                    array[index + i] = -i;
                }

                return null;
            }
        }

        /// <summary>
        /// A cyclic spin strip per reel, built from rows of icons, with long symbols stretched and
        /// each reel reversed so that increasing enumeration indexes climb the strip the same way
        /// they climb the view tapes.
        /// </summary>
        private class SpinedReels
        {
            private readonly int[][] _reels;
            private readonly int[] _simpleIcons;
            private readonly uint[] _enumerationEdges;

            public SpinedReels(IReadOnlyList<List<int>> reels, List<Symbol> longIcons, List<int> simpleIcons)
            {
                _simpleIcons = simpleIcons.ToArray();
                _reels = TransposeReels(reels);
                _enumerationEdges = new uint[_reels.Length];

                foreach (var reel in _reels)
                {
                    foreach (var item in longIcons)
                    {
                        // Only the first cell of a run counts as a start, with its predecessor
                        // checked cyclically, so a symbol that wraps past the end is found at its
                        // real head.
                        var index = FindIndex(reel, item.Index);
                        while (index != -1)
                        {
                            StretchSymbol(reel, index, item);
                            // Stretching writes cyclically, so a symbol near the end spills into
                            // the first cells; the search then continues after the stretched
                            // cells.
                            index = Array.IndexOf(reel, item.Index, (index + item.Height) % reel.Length);
                        }
                    }

                    // The reel is rotated to begin at a non-negative cell and then reversed.
                    PrepareReel(reel);
                    Array.Reverse(reel);
                }
            }

            public int this[int reel, uint enumerationIndex]
            {
                get
                {
                    // Strip position 0 lines up with the edge index set by SetEnumerationEdge; for
                    // example, strip length 10, edge 6 and enumeration index 8 give position
                    // (8+10-6)%10 = 2.
                    var index = (int)((enumerationIndex + _reels[reel].Length - _enumerationEdges[reel]) % _reels[reel].Length);
                    var icon = _reels[reel][index];
                    // Cells inside a stretched symbol are not returned; a simple icon picked by
                    // enumerationIndex modulo the simple icon count fills them instead, so an
                    // empty simple icon list throws here.
                    if (icon < 0)
                    {
                        return _simpleIcons[enumerationIndex % _simpleIcons.Length];
                    }

                    return icon;
                }
            }

            /// <summary>
            /// The edge is the enumeration index mapped to strip position 0, shifted by offset;
            /// callers pass the overflow count so the strip begins above any overflow cells.
            /// </summary>
            public void SetEnumerationEdge(int reel, uint enumerationIndex, int offset)
            {
                _enumerationEdges[reel] = (uint)(enumerationIndex + offset);
            }

            /// <summary>
            /// Rotates the reel left so it begins at its first non-negative cell; for example, [-1,
            /// -2, 5, 7] becomes [5, 7, -1, -2]. A reel with no non-negative cell is left as is.
            /// </summary>
            private static void PrepareReel(int[] reel)
            {
                var offset = Array.FindIndex(reel, x => x >= 0);
                if (offset > 0)
                {
                    var temp = new List<int>(reel);
                    for (var i = 0; i < reel.Length; i++)
                    {
                        reel[i] = temp[(i + offset) % reel.Length];
                    }
                }
            }

            private static int FindIndex(int[] reel, int index)
            {
                for (var i = 0; i < reel.Length; i++)
                {
                    if (reel[i] == index && reel[(i + reel.Length - 1) % reel.Length] != index)
                    {
                        return i;
                    }
                }

                return -1;
            }

            private static void StretchSymbol(int[] reel, int index, Symbol icon)
            {
                reel[index] = icon.ComplexIndex;
                for (var i = 1; i < icon.Height; i++)
                {
                    reel[(index + i) % reel.Length] = -i;
                }
            }

            /// <summary>
            /// Input lists are rows, each holding one icon per reel; the output has one array per
            /// reel, indexed by row. The width is taken from the first row, so an empty list
            /// throws.
            /// </summary>
            public static int[][] TransposeReels(IReadOnlyList<List<int>> reels)
            {
                int[][] iconsTransposed = new int[reels[0].Count][];

                for (var i = 0; i < iconsTransposed.Length; i++)
                {
                    iconsTransposed[i] = new int[reels.Count];

                    for (var j = 0; j < iconsTransposed[i].Length; j++)
                    {
                        iconsTransposed[i][j] = reels[j][i];
                    }
                }
                return iconsTransposed;
            }
        }

        public HalloweenIconEnumerator(int reelCount, int lineCount, List<Symbol> longIcons, List<int> simpleIcons)
        {
            _lineCount = lineCount;
            _longIcons = longIcons;
            _simpleIcons = simpleIcons;
            _mappedReels = new MappedReels(reelCount, lineCount, longIcons);
        }

        public void SetInitialReels(List<List<int>> initialReels)
        {
            var viewReels = SpinedReels.TransposeReels(initialReels);

            for (var reelIndex = 0; reelIndex < viewReels.Length; reelIndex++)
            {
                _mappedReels.MapViewReel(reelIndex, viewReels[reelIndex]);

                for (var lineIndex = 0; lineIndex < viewReels[reelIndex].Length; lineIndex++)
                {
                    _mappedReels.MapEnumerationIndex(reelIndex, lineIndex, (uint)(viewReels[reelIndex].Length - lineIndex));
                }
            }
        }

        public void SetSpinedReels(List<List<int>> spinedReels)
        {
            _spinedReels = new SpinedReels(spinedReels, _longIcons, _simpleIcons);
        }

        /// <summary>
        /// Mapped view cells take priority; every other index is read from the spin strip, so
        /// SetSpinedReels must have run.
        /// </summary>
        public int GetNext(int reelIndex, uint enumerationIndex)
        {
            var icon = _mappedReels[reelIndex, enumerationIndex];
            if (icon != int.MinValue)
            {
                return icon;
            }

            return _spinedReels[reelIndex, enumerationIndex];
        }

        public int GetInitial(int reelIndex, uint enumerationIndex)
        {
            // Index 0 starts an initial enumeration, and the spin strip is anchored just above the
            // visible lines and the overflow; for example, 3 lines and 2 overflow cells put strip
            // position 0 at index 6.
            if (enumerationIndex == 0)
            {
                _spinedReels.SetEnumerationEdge(reelIndex, (uint)(_lineCount + 1), _mappedReels.GetOverflow(reelIndex));
            }

            var icon = _mappedReels[reelIndex, enumerationIndex];

            if (icon != int.MinValue)
            {
                return icon;
            }

            // Unmapped initial indexes give 0 instead of reading the spin strip.
            return 0;
        }

        /// <summary>
        /// Replaces the mapped tape and clears its overflow, so it must come before the
        /// SetMappedWinIndex calls for that reel.
        /// </summary>
        public void SetWinTapes(int reel, IEnumerable<int> tapes)
        {
            _mappedReels.MapViewReel(reel, tapes.ToArray());
        }

        public void SetWinIndex(int reel, int line, int winIndex)
        {
            throw new NotSupportedException();
        }

        public void SetMappedWinIndex(int reel, int line, uint enumerationIndex)
        {
            _mappedReels.MapEnumerationIndex(reel, line, enumerationIndex);

            if (line == 0)
            {
                _spinedReels.SetEnumerationEdge(reel, enumerationIndex + 1, _mappedReels.GetOverflow(reel));
            }
        }
    }
}
