using System.Collections.Generic;

namespace Evtero
{
    /// <summary>
    /// A set that keeps the order items were added in and gives them as an array.
    /// </summary>
    public class SetArray<T> : IArrayHolder<T>
    {
        public T[] Array
        {
            get
            {
                if (_array == null)
                {
                    _array = _items.ToArray();
                }
                return _array;
            }
        }

        public int Count
        {
            get { return _items.Count; }
        }

        /// <summary>
        /// Returns false when the item is already held.
        /// </summary>
        public bool Add(T item)
        {
            if (!_set.Add(item))
            {
                return false;
            }
            _items.Add(item);
            _array = null;
            return true;
        }

        public bool Remove(T item)
        {
            if (!_set.Remove(item))
            {
                return false;
            }
            _items.Remove(item);
            _array = null;
            return true;
        }

        public bool Contains(T item)
        {
            return _set.Contains(item);
        }

        public void Clear()
        {
            _set.Clear();
            _items.Clear();
            _array = null;
        }

        readonly HashSet<T> _set = new HashSet<T>();
        readonly List<T> _items = new List<T>();
        T[] _array;
    }
}
