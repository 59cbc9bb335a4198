/*
 * Keeps queued tasks in a linked list under its own lock, along with a count of active workers.
 * QueueTask starts a pool worker only while that count is below the limit, and each worker takes
 * tasks from the front until it finds the list empty, then decrements the count inside the same
 * lock. Because the empty check and the decrement share a lock with QueueTask's increment, any
 * newly queued task is either seen by a running worker or gets a new one. A thread-static flag
 * marks worker threads so that inlining happens only on them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Slots.Common.Utils
{
    /// <summary>
    /// Runs queued tasks on the thread pool, at most maxDegreeOfParallelism at a time, in the
    /// order they were queued.
    /// </summary>
    public class LimitedConcurrencyLevelTaskScheduler : TaskScheduler
    {
        private readonly LinkedList<Task> _tasks = new LinkedList<Task>();
        private readonly int _maxDegreeOfParallelism;
        /// <summary>
        /// Changed only inside lock(_tasks), and stays between 0 and the limit.
        /// </summary>
        private int _runningWorkers;

        /// <summary>
        /// Per-thread, so only a pool thread while it is running ProcessItems sees true.
        /// </summary>
        [ThreadStatic]
        private static bool _currentThreadIsProcessingItems;

        public LimitedConcurrencyLevelTaskScheduler(int maxDegreeOfParallelism)
        {
            // A limit below 1 is rejected because such a scheduler would never start a worker.
            if (maxDegreeOfParallelism < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(maxDegreeOfParallelism));
            }
            _maxDegreeOfParallelism = maxDegreeOfParallelism;
        }

        public sealed override int MaximumConcurrencyLevel
        {
            get { return _maxDegreeOfParallelism; }
        }

        protected sealed override void QueueTask(Task task)
        {
            lock (_tasks)
            {
                _tasks.AddLast(task);
                if (_runningWorkers < _maxDegreeOfParallelism)
                {
                    _runningWorkers++;
                    // The unsafe variant queues the worker without capturing the caller's
                    // execution context.
                    ThreadPool.UnsafeQueueUserWorkItem(_ => ProcessItems(), null);
                }
            }
        }

        /// <summary>
        /// A worker takes queued tasks until none is left, then retires.
        /// </summary>
        private void ProcessItems()
        {
            _currentThreadIsProcessingItems = true;
            try
            {
                while (true)
                {
                    Task item;
                    lock (_tasks)
                    {
                        if (_tasks.Count == 0)
                        {
                            _runningWorkers--;
                            break;
                        }
                        item = _tasks.First.Value;
                        _tasks.RemoveFirst();
                    }
                    // Runs outside the lock so that queueing and other workers are not blocked
                    // during the task.
                    TryExecuteTask(item);
                }
            }
            finally
            {
                // Reset because the pool thread goes on to run other work afterwards.
                _currentThreadIsProcessingItems = false;
            }
        }

        /// <summary>
        /// Inline only on a worker of this scheduler, so the limit holds.
        /// </summary>
        protected sealed override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            if (!_currentThreadIsProcessingItems)
            {
                return false;
            }
            // A task that was queued must be taken off the list first, so that no worker picks it
            // up as well.
            if (taskWasPreviouslyQueued && !TryDequeue(task))
            {
                return false;
            }
            return TryExecuteTask(task);
        }

        protected sealed override bool TryDequeue(Task task)
        {
            lock (_tasks)
            {
                // Searches the list linearly and returns false when a worker has already taken the
                // task.
                return _tasks.Remove(task);
            }
        }

        protected sealed override IEnumerable<Task> GetScheduledTasks()
        {
            lock (_tasks)
            {
                // Returns a snapshot, so callers can enumerate it without holding the lock.
                return _tasks.ToArray();
            }
        }
    }
}
