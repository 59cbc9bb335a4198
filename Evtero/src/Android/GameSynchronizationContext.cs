using System;
using System.Collections.Generic;
using System.Threading;

namespace Evtero.Android
{
    /// <summary>
    /// Queues work posted to the game thread; the game thread runs it at the start of each frame.
    /// </summary>
    public class GameSynchronizationContext : SynchronizationContext
    {
        private readonly Queue<KeyValuePair<SendOrPostCallback, object>> _queue = new Queue<KeyValuePair<SendOrPostCallback, object>>();
        private readonly GameThreadEnvironment _environment;

        public GameSynchronizationContext(GameThreadEnvironment environment)
        {
            _environment = environment;
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (_queue)
            {
                _queue.Enqueue(new KeyValuePair<SendOrPostCallback, object>(d, state));
            }
        }

        /// <summary>
        /// Runs inline on the game thread; from another thread, waits until the game thread has run it.
        /// </summary>
        public override void Send(SendOrPostCallback d, object state)
        {
            if (Environment.CurrentManagedThreadId == _environment.ManagedThreadID)
            {
                d(state);
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(_ =>
                {
                    try
                    {
                        d(state);
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    finally
                    {
                        done.Set();
                    }
                }, null);
                done.Wait();
            }
            if (error != null)
            {
                throw new AggregateException(error);
            }
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }

        /// <summary>
        /// Runs what was queued before this call; work posted meanwhile waits for the next frame.
        /// </summary>
        public void RunPending()
        {
            int count;
            lock (_queue)
            {
                count = _queue.Count;
            }
            for (int i = 0; i < count; i++)
            {
                KeyValuePair<SendOrPostCallback, object> item;
                lock (_queue)
                {
                    item = _queue.Dequeue();
                }
                item.Key(item.Value);
            }
        }
    }
}
