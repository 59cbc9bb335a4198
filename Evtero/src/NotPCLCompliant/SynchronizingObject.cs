/*
 * Runs delegates on one captured synchronization context. Calls made from that context run at
 * once. Calls from anywhere else are posted to it and can be waited on through a small async
 * result, which a manual-reset event marks done.
 */
using System;
using System.ComponentModel;
using System.Threading;

namespace Evtero.NotPCLCompliant
{
    /// <summary>
    /// Lets a System.Timers.Timer raise its events on a synchronization context (the game thread).
    /// </summary>
    public class SynchronizingObject : ISynchronizeInvoke
    {
        public SynchronizingObject(SynchronizationContext context)
        {
            _context = context;
        }

        public bool InvokeRequired
        {
            // Compares with the context current on the calling thread, so a thread with no context
            // or a different one counts as needing a post.
            get { return SynchronizationContext.Current != _context; }
        }

        public IAsyncResult BeginInvoke(Delegate method, object[] args)
        {
            var result = new Result();
            _context.Post(_ =>
            {
                // Complete sits in finally so EndInvoke stops waiting even when the delegate
                // throws.
                try
                {
                    // The delegate's return value is kept in AsyncState, which EndInvoke hands
                    // back.
                    result.AsyncState = method.DynamicInvoke(args);
                }
                finally
                {
                    result.Complete();
                }
            }, null);
            return result;
        }

        public object EndInvoke(IAsyncResult result)
        {
            result.AsyncWaitHandle.WaitOne();
            return result.AsyncState;
        }

        public object Invoke(Delegate method, object[] args)
        {
            if (!InvokeRequired)
            {
                return method.DynamicInvoke(args);
            }
            // Invoke only reaches this from another thread, so the context's own thread is free to
            // run the post while this one blocks.
            return EndInvoke(BeginInvoke(method, args));
        }

        sealed class Result : IAsyncResult
        {
            public object AsyncState { get; set; }

            public WaitHandle AsyncWaitHandle
            {
                get { return _done.WaitHandle; }
            }

            public bool CompletedSynchronously
            {
                get { return false; }
            }

            public bool IsCompleted
            {
                get { return _done.IsSet; }
            }

            public void Complete()
            {
                _done.Set();
            }

            readonly ManualResetEventSlim _done = new ManualResetEventSlim();
        }

        readonly SynchronizationContext _context;
    }
}
