using System.Collections.Generic;

namespace Evtero.MVC
{
    /// <summary>
    /// Splits a table into pages of a screenful of rows, all columns; a request for one cell asks
    /// for its whole page.
    /// </summary>
    public class RollingPageCreator
    {
        private readonly int _columns;
        private readonly int _rows;

        public RollingPageCreator(int columns, int rowsOnScreen)
        {
            _columns = System.Math.Max(1, columns);
            _rows = System.Math.Max(1, rowsOnScreen);
        }

        public IEnumerable<Index> GetPage(Index index)
        {
            int first = index.Row / _rows * _rows;
            int last = System.Math.Min(first + _rows, index.Model.RowsCount);
            for (int row = first; row < last; row++)
            {
                for (int column = 0; column < _columns; column++)
                {
                    yield return new Index(index.Model, row, column);
                }
            }
        }
    }
}
