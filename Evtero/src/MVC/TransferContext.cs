using System;
using System.Collections.Generic;
using System.Threading;

namespace Evtero.MVC
{
    /// <summary>
    /// One request of a cached layer: the cells wanted, a token cancelled when the cache is
    /// flushed, and where to hand each cell's data and the end of the request.
    /// </summary>
    public class TransferContext<T>
    {
        private readonly Action<T, Index> _transfer;
        private readonly Action<TransferContext<T>> _end;
        private bool _ended;

        public TransferContext(IEnumerable<Index> indices, CancellationToken cancellationToken,
            Action<T, Index> transfer, Action<TransferContext<T>> end)
        {
            Indices = new List<Index>(indices);
            CancellationToken = cancellationToken;
            _transfer = transfer;
            _end = end;
        }

        public IReadOnlyList<Index> Indices { get; private set; }

        public CancellationToken CancellationToken { get; private set; }

        /// <summary>
        /// Hands over the data of one cell; ignored once the request is cancelled or ended.
        /// </summary>
        public void Transfer(T data, Index index)
        {
            if (!_ended && !CancellationToken.IsCancellationRequested && data != null)
            {
                _transfer(data, index);
            }
        }

        public void End()
        {
            if (!_ended)
            {
                _ended = true;
                _end(this);
            }
        }
    }
}
