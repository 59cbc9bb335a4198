using System;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Evtero
{
    /// <summary>
    /// Awaiting it continues on the given context; when already on it, the code goes on at once.
    /// </summary>
    public class SwitchAwaiter : INotifyCompletion
    {
        public SwitchAwaiter(SynchronizationContext context)
        {
            _context = context;
        }

        public bool IsCompleted
        {
            get { return _context == null || SynchronizationContext.Current == _context; }
        }

        public void OnCompleted(Action continuation)
        {
            _context.Post(_ => continuation(), null);
        }

        public void GetResult()
        {
        }

        readonly SynchronizationContext _context;
    }
}
