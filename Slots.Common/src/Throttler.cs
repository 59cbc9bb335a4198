/*
 * Guards a one-shot timer with a lock and a scheduled flag. Fire arms the timer only when no run
 * is pending, and Run clears the flag before invoking the action, so a Fire made while the action
 * runs schedules the next run. The action goes through the context's Post when a context is given;
 * otherwise it runs on the timer's pool thread. Dispose stops further runs, including one already
 * due.
 */
using System;
using System.Threading;

namespace Slots.Common
{
    /// <summary>
    /// Runs an action on a synchronization context at most once per interval: the first Fire
    /// schedules it after the interval; Fires until then join that run.
    /// </summary>
    public class Throttler : IDisposable
    {
        private readonly TimeSpan _interval;
        private readonly SynchronizationContext _context;
        private readonly Action _action;
        private readonly Timer _timer;
        private readonly object _lock = new object();
        private bool _scheduled;
        private bool _disposed;

        public Throttler(TimeSpan interval, SynchronizationContext context, Action action)
        {
            _interval = interval;
            _context = context;
            _action = action;
            // The timer is created unarmed, so only Change in Fire starts it.
            _timer = new Timer(_ => Run());
        }

        public void Fire()
        {
            lock (_lock)
            {
                if (_scheduled || _disposed)
                {
                    return;
                }
                _scheduled = true;
                // The infinite period makes each arming fire exactly once.
                _timer.Change(_interval, Timeout.InfiniteTimeSpan);
            }
        }

        private void Run()
        {
            lock (_lock)
            {
                _scheduled = false;
                if (_disposed)
                {
                    return;
                }
            }
            if (_context != null)
            {
                _context.Post(_ => _action(), null);
            }
            else
            {
                _action();
            }
        }

        public void Dispose()
        {
            lock (_lock)
            {
                _disposed = true;
                _timer.Dispose();
            }
        }
    }
}
