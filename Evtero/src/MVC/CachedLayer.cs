/*
 * Ties a cell lookup to an asynchronous fetch. GetData answers from an LRU list under _lock. On a
 * miss it gathers the still-needed cells of the index's page, marks them requested and raises
 * RequestData with Store and OnEnd as callbacks. Store makes each image into a sheet that owns its
 * texture, evicts past the capacity and raises DataChanged outside the lock. OnEnd clears leftover
 * request marks and tells the consumer it is ready after the first uncancelled transfer.
 * FlushCache and Dispose cancel running transfers and dispose every cached sheet.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Evtero.Content;
using Evtero.Graphics;

namespace Evtero.MVC
{
    /// <summary>
    /// Keeps images of cells (say, avatars from the web) as sprite sheets, at most a given count,
    /// dropping the least recently used. A missing cell asks for its whole page through
    /// RequestData; each image handed over raises DataChanged for its cell.
    /// </summary>
    public class CachedLayer : IDisposable
    {
        private readonly IPlatform _platform;
        private readonly RollingPageCreator _pageCreator;
        private readonly IDataConsumer _consumer;
        private readonly int _capacity;
        /// <summary>
        /// Maps each cached cell to its node in _order, so a hit moves to the front in constant
        /// time; Store, eviction and Clear change both together.
        /// </summary>
        private readonly Dictionary<Index, LinkedListNode<KeyValuePair<Index, SpriteFrameSheet>>> _cache =
            new Dictionary<Index, LinkedListNode<KeyValuePair<Index, SpriteFrameSheet>>>();
        /// <summary>
        /// The front is the most recently used sheet, and the back is evicted first.
        /// </summary>
        private readonly LinkedList<KeyValuePair<Index, SpriteFrameSheet>> _order = new LinkedList<KeyValuePair<Index, SpriteFrameSheet>>();
        /// <summary>
        /// Cells asked for but not yet stored or ended, which keeps GetData from requesting a cell
        /// twice.
        /// </summary>
        private readonly HashSet<Index> _requested = new HashSet<Index>();
        private readonly object _lock = new object();
        /// <summary>
        /// Replaced on every clear, so transfers started before a flush see their token cancelled.
        /// </summary>
        private CancellationTokenSource _cancellation = new CancellationTokenSource();
        /// <summary>
        /// Set by the first transfer that ends uncancelled, so later ends skip Ready.
        /// </summary>
        private bool _ready;

        public event Action<TransferContext<Image>> RequestData;

        public event Action<Index> DataChanged;

        public event Action CacheFlushed;

        public CachedLayer(IPlatform platform, RollingPageCreator pageCreator, IDataConsumer consumer, int capacity)
        {
            _platform = platform;
            _pageCreator = pageCreator;
            _consumer = consumer;
            _capacity = capacity;
        }

        /// <summary>
        /// The cell's image, or null while it is not cached (its page is then requested).
        /// </summary>
        public SpriteFrameSheet GetData(Index index)
        {
            List<Index> wanted;
            lock (_lock)
            {
                LinkedListNode<KeyValuePair<Index, SpriteFrameSheet>> node;
                if (_cache.TryGetValue(index, out node))
                {
                    // A hit moves to the front, so it is the last to be evicted.
                    _order.Remove(node);
                    _order.AddFirst(node);
                    return node.Value.Value;
                }
                // Already in flight, so no new request is made and the caller waits for
                // DataChanged.
                if (_requested.Contains(index))
                {
                    return null;
                }
                wanted = new List<Index>();
                foreach (var cell in _pageCreator.GetPage(index))
                {
                    // Only cells that are not cached, not in flight and still needed by the
                    // consumer are requested; a page of 10 with 3 cached and 2 in flight asks for
                    // at most 5.
                    if (!_cache.ContainsKey(cell) && !_requested.Contains(cell) && _consumer.NeedData(cell))
                    {
                        wanted.Add(cell);
                        _requested.Add(cell);
                    }
                }
            }
            // Raised outside the lock, so handler code runs without holding _lock.
            var handler = RequestData;
            if (wanted.Count > 0 && handler != null)
            {
                handler(new TransferContext<Image>(wanted, _cancellation.Token, Store, OnEnd));
            }
            return null;
        }

        private void Store(Image image, Index index)
        {
            // The texture is read before locking, and the sheet from Create owns it and disposes
            // it with itself.
            var sheet = SpriteFrameSheet.Create(TextureReader.ReadTexture(image, _platform));
            lock (_lock)
            {
                _requested.Remove(index);
                LinkedListNode<KeyValuePair<Index, SpriteFrameSheet>> old;
                // Storing a cell again replaces and disposes its older sheet.
                if (_cache.TryGetValue(index, out old))
                {
                    _order.Remove(old);
                    old.Value.Value.Dispose();
                }
                _cache[index] = _order.AddFirst(new KeyValuePair<Index, SpriteFrameSheet>(index, sheet));
                // Evicts from the back until the count fits: with capacity 2 and A, B cached,
                // storing C drops and disposes the least recently used. A capacity of zero or less
                // evicts even the new sheet.
                while (_order.Count > _capacity)
                {
                    var last = _order.Last;
                    _order.RemoveLast();
                    _cache.Remove(last.Value.Key);
                    last.Value.Value.Dispose();
                }
            }
            var handler = DataChanged;
            if (handler != null)
            {
                handler(index);
            }
        }

        private void OnEnd(TransferContext<Image> context)
        {
            lock (_lock)
            {
                // Cells the transfer never delivered are unmarked, so a later GetData can ask for
                // them again.
                foreach (var index in context.Indices)
                {
                    _requested.Remove(index);
                }
            }
            // A transfer cancelled by a flush does not count toward the consumer being ready.
            if (!_ready && !context.CancellationToken.IsCancellationRequested)
            {
                _ready = true;
                _consumer.Ready();
            }
        }

        /// <summary>
        /// Drops every image and cancels the requests under way.
        /// </summary>
        public void FlushCache()
        {
            Clear();
            var handler = CacheFlushed;
            if (handler != null)
            {
                handler();
            }
        }

        private void Clear()
        {
            lock (_lock)
            {
                // Cancelling first tells transfers in flight to stop, and the fresh source serves
                // later requests.
                _cancellation.Cancel();
                _cancellation = new CancellationTokenSource();
                foreach (var entry in _order)
                {
                    entry.Value.Dispose();
                }
                _order.Clear();
                _cache.Clear();
                _requested.Clear();
            }
        }

        public void Dispose()
        {
            // Like FlushCache but without raising CacheFlushed.
            Clear();
        }
    }
}
