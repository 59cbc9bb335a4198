using System;
using System.Threading;
using System.Threading.Tasks;

namespace Core.Utils
{
    public static class AsyncOps
    {
        /// <summary>
        /// Runs the operation; its cancellation ends it quietly, any other failure reaches the
        /// caller. A token already cancelled skips the operation.
        /// </summary>
        public static async Task Try(Func<Task> operation, CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            try
            {
                await operation();
            }
            catch (OperationCanceledException)
            {
            }
        }
    }
}
