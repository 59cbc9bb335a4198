/*
 * Runs the callback in a delay loop, first after dueTime and then after each period, until Dispose
 * cancels the shared token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace EventStreaming.Utils
{
    /// <summary>
    /// Calls back with state after dueTime, then once every period, until disposed.
    /// </summary>
    public class Timer : IDisposable
    {
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();

        public Timer( Action<object> callback, object state, TimeSpan dueTime, TimeSpan period )
        {
            // Run returns at its first pending await, so the constructor does not block.
            Run( callback, state, dueTime, period, _cancellation.Token );
        }

        private static async void Run( Action<object> callback, object state, TimeSpan dueTime, TimeSpan period, CancellationToken token )
        {
            try
            {
                await Task.Delay( dueTime, token ).ConfigureAwait( false );
                while ( !token.IsCancellationRequested )
                {
                    callback( state );
                    // Period counts from the callback's return, so a 100 ms period with a 30 ms
                    // callback fires about every 130 ms.
                    await Task.Delay( period, token ).ConfigureAwait( false );
                }
            }
            catch ( OperationCanceledException )
            {
            }
        }

        public void Dispose()
        {
            // The pending delay then throws a cancellation that Run swallows, so no further
            // callback starts.
            _cancellation.Cancel();
        }
    }
}
