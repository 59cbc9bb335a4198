using System;
using System.Collections.Generic;

namespace Evtero.MVC
{
    /// <summary>
    /// Ties a model's cells to scroll items: which item class shows a cell's data, how big it is,
    /// and how data goes into an item. Items are kept per class and reused. Shared by reference
    /// counting: the last Release disposes it.
    /// </summary>
    public abstract class DataViewBinding : IDisposable
    {
        private readonly Dictionary<Type, Stack<IScrollItem>> _free = new Dictionary<Type, Stack<IScrollItem>>();
        private int _references;

        public virtual Size SizeHint(Index index, Type dataType)
        {
            return Size.Empty;
        }

        protected abstract Type DataTypeToItemType(Type type, Index index);

        protected abstract IScrollItem CreateItemByType(Type type);

        protected abstract void SetDataInternal(IScrollItem so, Index index, object dataObject, int role);

        /// <summary>
        /// An item showing the cell's data (a reused one when there is one free); null for an
        /// empty cell or data the binding does not show.
        /// </summary>
        public IScrollItem GetItem(Index index)
        {
            var data = index.Model.Data(index);
            if (data == null)
            {
                return null;
            }
            var itemType = DataTypeToItemType(data.GetType(), index);
            if (itemType == null)
            {
                return null;
            }
            Stack<IScrollItem> free;
            var item = _free.TryGetValue(itemType, out free) && free.Count > 0 ? free.Pop() : CreateItemByType(itemType);
            SetDataInternal(item, index, data, 0);
            return item;
        }

        /// <summary>
        /// Puts the data of the cell into the item again.
        /// </summary>
        public void SetData(IScrollItem item, Index index, int role)
        {
            SetDataInternal(item, index, index.Model.Data(index), role);
        }

        /// <summary>
        /// Gives an item back for reuse.
        /// </summary>
        public void FreeItem(IScrollItem item)
        {
            Stack<IScrollItem> free;
            if (!_free.TryGetValue(item.GetType(), out free))
            {
                free = new Stack<IScrollItem>();
                _free[item.GetType()] = free;
            }
            free.Push(item);
        }

        public void AddReference()
        {
            _references++;
        }

        public void Release()
        {
            if (--_references <= 0)
            {
                Dispose();
            }
        }

        public virtual void Dispose()
        {
            foreach (var free in _free.Values)
            {
                foreach (var item in free)
                {
                    foreach (var view in item.Views)
                    {
                        view.Dispose();
                    }
                }
            }
            _free.Clear();
        }
    }
}
