using System;
using System.Collections.Generic;
using System.Linq;

namespace ReelsEngine
{
    /// <summary>
    /// Maps the runs of tall icons in reel columns (cells in upward order, as enumeration indexes
    /// run) to the cells the icon models draw: one tall icon per Height cells, its top cell
    /// first (part 0).
    /// </summary>
    internal class TallIconRuns
    {
        private readonly Func<int, int> _heightOf;
        private readonly Func<int, int, int> _cell;
        private readonly Func<int, int, int> _shortRun;

        /// <param name="heightOf">The height of an icon; 1 for a plain one.</param>
        /// <param name="cell">The value of the part (0 at the top) of a tall icon.</param>
        /// <param name="shortRun">The value of a cell (reel, icon) of a run too short for a whole icon.</param>
        public TallIconRuns(Func<int, int> heightOf, Func<int, int, int> cell, Func<int, int, int> shortRun)
        {
            _heightOf = heightOf;
            _cell = cell;
            _shortRun = shortRun;
        }

        /// <summary>
        /// Lines are indexed by enumeration index and each holds one icon per reel.
        /// </summary>
        public List<List<int>> MapLines(List<List<int>> lines, int reelCount, bool wrap)
        {
            if (lines == null || lines.Count == 0)
            {
                return lines;
            }
            var result = lines.Select(line => line.ToList()).ToList();
            for (int reel = 0; reel < reelCount; reel++)
            {
                if (result.Any(line => reel >= line.Count))
                {
                    continue;
                }
                var column = result.Select(line => line[reel]).ToArray();
                MapColumn(reel, column, wrap);
                for (int i = 0; i < column.Length; i++)
                {
                    result[i][reel] = column[i];
                }
            }
            return result;
        }

        /// <summary>
        /// Maps one column in place. With wrap the column is a circular strip. Without it, a short
        /// run at the top is an icon cut off by the top: the cells of it above the column are
        /// returned, from the lowest up (null when there are none); a short run at the bottom is an
        /// icon cut off by the bottom.
        /// </summary>
        public int[] MapColumn(int reel, int[] column, bool wrap)
        {
            int[] overflow = null;
            var length = column.Length;
            // With wrap, runs are searched from a cell that starts one, so none is split.
            var start = 0;
            if (wrap)
            {
                while (start < length && column[start] == column[(start + length - 1) % length])
                {
                    start++;
                }
                if (start == length)
                {
                    start = 0;
                }
            }

            var done = 0;
            while (done < length)
            {
                var first = (start + done) % length;
                var icon = column[first];
                var run = 1;
                while (done + run < length && column[(first + run) % length] == icon)
                {
                    run++;
                }
                var height = _heightOf(icon);
                if (height > 1)
                {
                    var isTop = !wrap && done + run == length;
                    var isBottom = !wrap && done == 0;
                    overflow = MapRun(reel, column, first, run, icon, height, isBottom, isTop) ?? overflow;
                }
                done += run;
            }
            return overflow;
        }

        private int[] MapRun(int reel, int[] column, int first, int run, int icon, int height, bool isBottom, bool isTop)
        {
            var length = column.Length;
            var whole = run / height * height;
            var rest = run - whole;
            // Whole icons from the top of the run down.
            for (int i = 0; i < whole; i++)
            {
                column[(first + run - 1 - i) % length] = _cell(icon, i % height);
            }
            if (rest == 0)
            {
                return null;
            }
            if (isTop && whole == 0)
            {
                // The icon's top lies above the column.
                var hidden = height - rest;
                for (int i = 0; i < rest; i++)
                {
                    column[(first + rest - 1 - i) % length] = _cell(icon, hidden + i);
                }
                var overflow = new int[hidden];
                for (int k = 1; k <= hidden; k++)
                {
                    overflow[k - 1] = _cell(icon, hidden - k);
                }
                return overflow;
            }
            for (int i = 0; i < rest; i++)
            {
                // At the bottom, the icon's lower part lies below the column.
                column[(first + i) % length] = isBottom ? _cell(icon, rest - 1 - i) : _shortRun(reel, icon);
            }
            return null;
        }
    }
}
