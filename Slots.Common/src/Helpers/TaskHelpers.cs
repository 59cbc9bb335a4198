using System;
using System.Threading;
using System.Threading.Tasks;

namespace Slots.Common.Helpers
{
    public static class TaskHelpers
    {
        public static Task CompletedTask
        {
            get { return Task.CompletedTask; }
        }

        /// <summary>
        /// The task's result as an object, for lists of tasks of several result types.
        /// </summary>
        public static async Task<object> UpCastToObject<T>(this Task<T> task)
        {
            return await task.ConfigureAwait(false);
        }

        /// <summary>
        /// The task's result, or OperationCanceledException as soon as the token is cancelled
        /// (the task itself runs on).
        /// </summary>
        public static async Task<T> WithCancellation<T>(this Task<T> task, CancellationToken cancellationToken)
        {
            var cancelled = new TaskCompletionSource<bool>();
            using (cancellationToken.Register(() => cancelled.TrySetResult(true)))
            {
                if (task != await Task.WhenAny(task, cancelled.Task).ConfigureAwait(false))
                {
                    throw new OperationCanceledException(cancellationToken);
                }
            }
            return await task.ConfigureAwait(false);
        }

        /// <summary>
        /// The task's result, or null when it fails with TException.
        /// </summary>
        public static async Task<T> ReturnNullOnException<T, TException>(this Task<T> task)
            where T : class
            where TException : Exception
        {
            try
            {
                return await task.ConfigureAwait(false);
            }
            catch (TException)
            {
                return null;
            }
        }

        /// <summary>
        /// A task that ends with the event's first value (cancelled with the token); the handler
        /// is removed again either way.
        /// </summary>
        public static Task<T> FromEvent<T>(Action<Action<T>> subscribe, Action<Action<T>> unsubscribe, CancellationToken cancellationToken)
        {
            var completion = new TaskCompletionSource<T>();
            CancellationTokenRegistration registration = default(CancellationTokenRegistration);
            Action<T> handler = null;
            handler = value =>
            {
                unsubscribe(handler);
                registration.Dispose();
                completion.TrySetResult(value);
            };
            subscribe(handler);
            registration = cancellationToken.Register(() =>
            {
                unsubscribe(handler);
                completion.TrySetCanceled(cancellationToken);
            });
            return completion.Task;
        }
    }
}
