using System;

namespace Evtero.MVC
{
    /// <summary>
    /// Data in rows and columns for views to show. A model says when cells change; a view asks
    /// it again for them.
    /// </summary>
    public abstract class AbstractModel
    {
        /// <summary>
        /// Raised with the first and last changed cells (null for the whole model) and the role.
        /// </summary>
        public event Action<Index, Index, int> DataChanged;

        public abstract int RowsCount { get; }

        public abstract int ColumnsCount { get; }

        public abstract object Data(Index index);

        /// <summary>
        /// Tells the views that every cell may have changed.
        /// </summary>
        public void Invalidate(int role)
        {
            OnDataChanged(null, null, role);
        }

        public void Invalidate()
        {
            Invalidate(0);
        }

        /// <summary>
        /// Removes rows; false when the model cannot.
        /// </summary>
        public bool RemoveRows(int startRow, int count)
        {
            if (!DoRemoveRows(startRow, count))
            {
                return false;
            }
            Invalidate(0);
            return true;
        }

        public bool RemoveRow(int row)
        {
            return RemoveRows(row, 1);
        }

        protected virtual bool DoRemoveRows(int startRow, int count)
        {
            return false;
        }

        protected void OnDataChanged(Index from, Index to, int role)
        {
            var handler = DataChanged;
            if (handler != null)
            {
                handler(from, to, role);
            }
        }
    }
}
