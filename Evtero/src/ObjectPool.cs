using System;
using System.Collections.Generic;

namespace Evtero
{
    /// <summary>
    /// Keeps created objects for reuse: TakeOne hands out a free one (or a new one from the factory),
    /// Return gives it back. Disposing the pool disposes every object it created.
    /// </summary>
    public class ObjectPool<T> : IDisposable where T : class
    {
        private readonly Func<T> _factory;
        private readonly Stack<T> _free = new Stack<T>();
        private readonly List<T> _all = new List<T>();

        public ObjectPool(Func<T> factory, int initialCount)
        {
            _factory = factory;
            for (int i = 0; i < initialCount; i++)
            {
                _free.Push(Create());
            }
        }

        public T TakeOne()
        {
            return _free.Count > 0 ? _free.Pop() : Create();
        }

        public void Return(T item)
        {
            if (item != null && !_free.Contains(item))
            {
                _free.Push(item);
            }
        }

        public void Dispose()
        {
            foreach (var item in _all)
            {
                var disposable = item as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
            _all.Clear();
            _free.Clear();
        }

        private T Create()
        {
            var item = _factory();
            _all.Add(item);
            return item;
        }
    }
}
