using System;
using System.Threading.Tasks;

namespace Slots.Common.Lobby
{
    /// <summary>
    /// Keeps the last result of a loader and loads it again once the interval has passed (checked
    /// on each HandleTick). GetItemsAsync gives the kept result, waiting for a load when there is
    /// none yet.
    /// </summary>
    public class CacheWithPolling
    {
        private readonly TimeSpan _interval;
        private readonly object _lock = new object();
        private Func<Task<object>> _loader;
        private Task<object> _current;
        private DateTime _loadedAt = DateTime.MinValue;

        public CacheWithPolling(TimeSpan interval)
        {
            _interval = interval;
        }

        /// <summary>
        /// Raised with the new result after each load.
        /// </summary>
        public event Action<object> Updated;

        public void SetLoaderFunc<T>(Func<Task<T>> loader)
        {
            _loader = async () => await loader();
        }

        public void HandleTick()
        {
            lock (_lock)
            {
                if (_current != null && !_current.IsCompleted)
                {
                    return;
                }
                if (_current != null && DateTime.UtcNow - _loadedAt < _interval)
                {
                    return;
                }
            }
            StartLoad();
        }

        public async Task<T> GetItemsAsync<T>()
        {
            Task<object> current;
            lock (_lock)
            {
                current = _current;
            }
            return (T)await (current ?? StartLoad());
        }

        public Task ForceReload()
        {
            return StartLoad();
        }

        public void Reset()
        {
            lock (_lock)
            {
                _current = null;
                _loadedAt = DateTime.MinValue;
            }
        }

        private Task<object> StartLoad()
        {
            var load = LoadAsync();
            lock (_lock)
            {
                _current = load;
                _loadedAt = DateTime.UtcNow;
            }
            return load;
        }

        private async Task<object> LoadAsync()
        {
            var result = await _loader();
            var handler = Updated;
            if (handler != null)
            {
                handler(result);
            }
            return result;
        }
    }
}
