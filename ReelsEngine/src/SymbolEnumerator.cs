using System;
using System.Collections.Generic;
using System.Linq;

namespace ReelsEngine
{
    /// <summary>
    /// An icon enumerator for reels with super symbols (icons drawn over several cells). A run of
    /// a super symbol's icon on a reel becomes one symbol per Height cells: the top cell holds the
    /// symbol's ComplexIndex and the cells below it hold -1, -2 and so on (drawn by the top cell).
    /// A run too short for a whole symbol gets icons from the correction function instead.
    /// </summary>
    public class SymbolEnumerator : DefaultIconEnumerator
    {
        protected readonly List<Symbol> _symbols;
        protected readonly Func<int, int> _correctFunction;

        // The reels (in groups) that symbols wider than one reel may take; the runs here are
        // mapped reel by reel.
        protected readonly int[][] _symbolReels;
        private readonly TallIconRuns _runs;
        // Per reel, the cells of a symbol cut off at the top of the win tape, from the cell just
        // above the top line upward.
        private readonly int[][] _overflow;

        public SymbolEnumerator(int reelCount, int lineCount, List<Symbol> symbols, Func<int, int> correctFunction, int[][] symbolReels = null)
            : base(reelCount, lineCount)
        {
            _symbols = symbols ?? new List<Symbol>();
            _correctFunction = correctFunction;
            _symbolReels = symbolReels;
            _overflow = new int[reelCount][];
            _runs = new TallIconRuns(HeightOf, CellOf, (reel, icon) => _correctFunction != null ? _correctFunction(reel) : icon);
        }

        public int ReelCount
        {
            get { return reelCount; }
        }

        public override void SetInitialReels(List<List<int>> initialReels)
        {
            base.SetInitialReels(_symbols.Count > 0 ? _runs.MapLines(initialReels, reelCount, false) : initialReels);
        }

        /// <summary>
        /// The spun strips wrap, so a symbol may run over a strip's end.
        /// </summary>
        public override void SetSpinedReels(List<List<int>> spinedReels)
        {
            base.SetSpinedReels(_symbols.Count > 0 ? _runs.MapLines(spinedReels, reelCount, true) : spinedReels);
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

        /// <summary>
        /// Lines (each indexed by reel) to one list per reel.
        /// </summary>
        protected List<List<int>> ToReelLine(List<List<int>> lineReel)
        {
            if (lineReel == null || lineReel.Count == 0)
            {
                return lineReel;
            }
            return Enumerable.Range(0, reelCount).Select(reel => lineReel.Select(line => line[reel]).ToList()).ToList();
        }

        private int HeightOf(int icon)
        {
            var symbol = _symbols.FirstOrDefault(s => s.Index == icon);
            return symbol != null ? symbol.Height : 1;
        }

        private int CellOf(int icon, int part)
        {
            return part == 0 ? _symbols.First(s => s.Index == icon).ComplexIndex : -part;
        }
    }
}
