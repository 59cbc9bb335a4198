using System.Collections.Generic;
using System.Linq;

namespace ReelsEngine
{
    /// <summary>
    /// An icon enumerator for big symbols that take a square of cells over neighbouring reels of a
    /// symbol reel group (reels that spin together). A square of one big symbol's icon becomes that
    /// symbol: its top left cell holds the symbol's ComplexIndex and the other cells -1 (drawn by
    /// the top left cell). Larger squares are taken first.
    /// </summary>
    public class BigIconEnumerator : DefaultIconEnumerator
    {
        private readonly List<Symbol> _symbols;
        private readonly List<List<int>> _lastSpinResult;
        private readonly int[][] _symbolReels;
        // The win tapes as the server gives them, per reel, top line first.
        private readonly int[][] _rawWinTapes;

        /// <param name="lastSpinResult">The view of the last spin (one list per reel, top line
        /// first); when given, the reels start with it.</param>
        /// <param name="symbolReels">The groups of reels that spin together.</param>
        public BigIconEnumerator(int reelCount, int lineCount, List<Symbol> symbols, List<List<int>> lastSpinResult, int[][] symbolReels)
            : base(reelCount, lineCount)
        {
            _symbols = (symbols ?? new List<Symbol>()).OrderByDescending(symbol => symbol.Width * symbol.Height).ToList();
            _lastSpinResult = lastSpinResult;
            _symbolReels = symbolReels ?? new int[0][];
            _rawWinTapes = new int[reelCount][];
        }

        /// <summary>
        /// Lines are indexed by enumeration index (the bottom line first) and hold one icon per
        /// reel.
        /// </summary>
        public override void SetInitialReels(List<List<int>> initialReels)
        {
            if (_lastSpinResult != null && _lastSpinResult.Count >= reelCount)
            {
                initialReels = Enumerable.Range(0, lineCount)
                    .Select(line => Enumerable.Range(0, reelCount).Select(reel => _lastSpinResult[reel][lineCount - 1 - line]).ToList())
                    .ToList();
            }
            base.SetInitialReels(MapLines(initialReels));
        }

        public override void SetSpinedReels(List<List<int>> spinedReels)
        {
            base.SetSpinedReels(MapLines(spinedReels));
        }

        /// <summary>
        /// The squares over the reels of the group are mapped anew with each tape of the group.
        /// </summary>
        public override void SetWinTapes(int reel, IEnumerable<int> tapes)
        {
            _rawWinTapes[reel] = tapes.ToArray();
            var group = _symbolReels.FirstOrDefault(reels => reels.Contains(reel));
            if (group == null)
            {
                base.SetWinTapes(reel, _rawWinTapes[reel]);
                return;
            }
            var reels = group.Where(r => r < reelCount && _rawWinTapes[r] != null).ToArray();
            var height = reels.Min(r => _rawWinTapes[r].Length);
            var grid = new Dictionary<int, int[]>();
            foreach (var r in reels)
            {
                grid[r] = _rawWinTapes[r].Take(height).ToArray();
            }
            // Tapes run from the top line down, so the top left cell is the first of the column.
            MapSquares(grid, reels, height, false);
            foreach (var r in reels)
            {
                base.SetWinTapes(r, grid[r]);
            }
        }

        private List<List<int>> MapLines(List<List<int>> lines)
        {
            if (lines == null || lines.Count == 0 || _symbols.Count == 0)
            {
                return lines;
            }
            var result = lines.Select(line => line.ToList()).ToList();
            foreach (var group in _symbolReels)
            {
                var reels = group.Where(r => r < reelCount && result.All(line => r < line.Count)).ToArray();
                var grid = reels.ToDictionary(r => r, r => result.Select(line => line[r]).ToArray());
                // Lines run from the bottom up, so the top of a square is its last line.
                MapSquares(grid, reels, result.Count, true);
                foreach (var r in reels)
                {
                    for (int line = 0; line < result.Count; line++)
                    {
                        result[line][r] = grid[r][line];
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Marks the squares in the columns of the reels (all of one height). With upward columns
        /// a square's top is its highest cell, else its first.
        /// </summary>
        private void MapSquares(Dictionary<int, int[]> grid, int[] reels, int height, bool upward)
        {
            var sorted = reels.OrderBy(r => r).ToArray();
            var taken = sorted.ToDictionary(r => r, r => new bool[height]);
            foreach (var symbol in _symbols)
            {
                var width = symbol.Width;
                var size = symbol.Height;
                for (int first = 0; first + width <= sorted.Length; first++)
                {
                    // The reels of the square must be neighbours.
                    if (sorted[first + width - 1] - sorted[first] != width - 1)
                    {
                        continue;
                    }
                    for (int cell = 0; cell + size <= height; cell++)
                    {
                        if (!IsSquare(grid, taken, sorted, first, width, cell, size, symbol.Index))
                        {
                            continue;
                        }
                        var head = upward ? cell + size - 1 : cell;
                        for (int r = first; r < first + width; r++)
                        {
                            for (int c = cell; c < cell + size; c++)
                            {
                                taken[sorted[r]][c] = true;
                                grid[sorted[r]][c] = r == first && c == head ? symbol.ComplexIndex : -1;
                            }
                        }
                    }
                }
            }
        }

        private static bool IsSquare(Dictionary<int, int[]> grid, Dictionary<int, bool[]> taken, int[] reels, int first, int width, int cell, int size, int icon)
        {
            for (int r = first; r < first + width; r++)
            {
                for (int c = cell; c < cell + size; c++)
                {
                    if (taken[reels[r]][c] || grid[reels[r]][c] != icon)
                    {
                        return false;
                    }
                }
            }
            return true;
        }
    }
}
