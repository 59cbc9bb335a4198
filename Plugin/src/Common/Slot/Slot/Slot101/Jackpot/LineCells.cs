/*
 * Shows a prize amount as a row of single-character cells and animates the change to a new amount.
 * Update lays the comma-separated amount out left to right from a fixed start offset. Shift builds
 * the next amount right to left, one cell height below, so it ends at the same right edge. It
 * moves the incoming cells together with the changed cells of the current row, then swaps the
 * rows. Both methods draw cells from one shared queue, and Clear returns them to it.
 */
namespace Plugin.Common.Slot.Slot.Slot101.Jackpot
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Evtero;
    using Evtero.Scene;
    using Slots.Common.Utils;

    internal class LineCells
    {
        /// <summary>
        /// Picked by GetShiftType from how many characters the next amount has beyond the current
        /// row: One for one more, Two for two more, and Normal for any other difference, zero
        /// included.
        /// </summary>
        private enum ShiftType
        {
            Normal,
            One,
            Two,
        }

        private readonly CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// Pool of reusable cells. During Shift it must hold the current row's cells plus one cell
        /// per character of the next amount, because Queue.Dequeue throws on an empty queue.
        /// </summary>
        private readonly Queue<SymbolCell> _availableCells = new Queue<SymbolCell>();
        private readonly List<SymbolCell> _activeRowCells = new List<SymbolCell>();
        /// <summary>
        /// X coordinate of the next free slot. After Update it is the right edge of the row, and
        /// Shift relies on that.
        /// </summary>
        private int _pointer;
        private readonly int _startOffset;

        public LineCells(Size cellSize, IEnumerable<TextSceneObject> availableTexts, CancellationTokenSource cancellationTokenSource)
        {
            _cancellationTokenSource = cancellationTokenSource;
            // Left margin of one and a half cells, e.g. a cell width of 40 gives a start of 60.
            _startOffset = (int)(cellSize.Width * 1.5);

            foreach (var text in availableTexts)
            {
                _availableCells.Enqueue(new SymbolCell(text, 500));
            }
        }

        public void Update(double prizePool)
        {
            // Returns the previous row to the pool and resets _pointer to the start offset before
            // the new row is laid out.
            Clear();
            string symbols = ToSymbolsString(prizePool);
            for (int cellIndex = 0; cellIndex < symbols.Length; cellIndex++)
            {
                var cellChar = symbols[cellIndex];
                var availableCell = _availableCells.Dequeue();
                availableCell.Position = new Vector2D(_pointer, 0);
                availableCell.Text = cellChar;
                _activeRowCells.Add(availableCell);
                _pointer += availableCell.Size.Width;
            }
        }

        private static string ToSymbolsString(double prizePool)
        {
            return prizePool.ToCommaSeparatedString();
        }

        public async Task Shift(double nextPrize)
        {
            string nextSymbols = ToSymbolsString(nextPrize);
            // The next row is built leftwards from the current row's right edge, so both rows are
            // right-aligned.
            int shiftPointer = _pointer;

            // Saved because Clear later resets _pointer to the start offset.
            var point = _pointer;
            var shiftedCells = new List<SymbolCell>();
            var belowCells = new List<SymbolCell>(nextSymbols.Length);
            var shiftType = GetShiftType(nextSymbols.Length);
            int maxShiftCellsCount = GetMaxShiftCellsCount(shiftType, nextSymbols);
            int useCellCount = 0;

            for (int cellIndex = nextSymbols.Length - 1; cellIndex >= 0; cellIndex--)
            {
                useCellCount++;
                var cell = _availableCells.Dequeue();
                cell.Text = nextSymbols[cellIndex];

                if (shiftType == ShiftType.Normal)
                {
                    // In Normal mode only the changed tail is shown. useCellCount counts from the
                    // right, so the first maxShiftCellsCount cells built, minus punctuation, are
                    // visible.
                    cell.Visible = useCellCount <= maxShiftCellsCount && !cell.IsPunctuation;
                }
                else
                {
                    // For longer amounts every digit is shown. Punctuation is shown only for Two,
                    // or for the cell at index 1 under One.
                    cell.Visible = !cell.IsPunctuation || shiftType == ShiftType.Two || cellIndex == 1; 
                }

                shiftPointer -= cell.Size.Width;
                // A y equal to the cell height places the incoming row one cell below the current
                // one.
                cell.Position = new Vector2D(shiftPointer, cell.Size.Height);
                belowCells.Add(cell);
                // For One and Two maxShiftCellsCount is 0, so the condition short-circuits before
                // indexing _activeRowCells with an index that may lie past its end.
                if (useCellCount <= maxShiftCellsCount && !_activeRowCells[cellIndex].IsPunctuation)
                {
                    shiftedCells.Add(_activeRowCells[cellIndex]);
                }
            }

            var moveCellTasks = belowCells.Select(cell => cell.ShiftAsync()).ToList();
            moveCellTasks.AddRange(shiftedCells.Select(cell => cell.ShiftAsync()));
            await Task.WhenAll(moveCellTasks);

            // On cancellation the old row stays active and the new cells are not returned to the
            // pool.
            if (_cancellationTokenSource.IsCancellationRequested)
            {
                return;
            }

            Clear();
            shiftedCells.Clear();
            // The cells were collected from the rightmost character, so reversing restores
            // left-to-right order for _activeRowCells.
            belowCells.Reverse();

            foreach (var cell in belowCells)
            {
                cell.Visible = true;
                _activeRowCells.Add(cell);
            }

            _pointer = point;
        }

        /// <summary>
        /// Counts the changed tail of the row. Example: the current row is "1,234" and the next is
        /// "1,235". The first mismatch is at index 4, so the result is 5 - 4 = 1, and only the last
        /// digit moves. The result is 0 when nothing differs or the shift type is not Normal.
        /// </summary>
        private int GetMaxShiftCellsCount(ShiftType shiftType, string nextSymbols)
        {
            int maxShiftCellsCount = 0;
            if (shiftType == ShiftType.Normal)
            {
                for (int i = 0; i < _activeRowCells.Count; i++)
                {
                    if (_activeRowCells[i].Text != nextSymbols[i])
                    {
                        maxShiftCellsCount = _activeRowCells.Count - i;
                        break;
                    }
                }
            }

            return maxShiftCellsCount;
        }

        private ShiftType GetShiftType(int nextRowLength)
        {
            int cellCountDif = nextRowLength - _activeRowCells.Count;
            switch (cellCountDif)
            {
                case 1:
                    return ShiftType.One;
                case 2:
                    return ShiftType.Two;
            }

            return ShiftType.Normal;
        }

        /// <summary>
        /// Blanks each active cell, moves it to the origin and queues it for reuse.
        /// </summary>
        private void Clear()
        {
            foreach (var cell in _activeRowCells)
            {
                cell.Text = ' ';
                cell.Position = Vector2D.Zero;
                _availableCells.Enqueue(cell);
            }

            _activeRowCells.Clear();
            _pointer = _startOffset;
        }
    }
}
