using System;
using System.Threading;
using System.Threading.Tasks;

namespace Evtero
{
    /// <summary>
    /// Runs work on the game thread: inline when already there, else through the game thread's
    /// synchronization context.
    /// </summary>
    public static class ContextMarshaller
    {
        public static void Marshal(Game game, Action action)
        {
            Marshal(game.Platform.GameThreadEnvironment, action);
        }

        public static void Marshal(IThreadEnvironment environment, Action action)
        {
            if (Environment.CurrentManagedThreadId == environment.ManagedThreadID)
            {
                action();
            }
            else
            {
                // Send waits until the game thread has run the action.
                environment.SynchronizationContext.Send(_ => action(), null);
            }
        }

        public static Task MarshalAsync(Game game, Action action)
        {
            return MarshalAsync(game.Platform.GameThreadEnvironment, action);
        }

        public static Task MarshalAsync(Game game, Func<Task> action)
        {
            return MarshalAsync(game.Platform.GameThreadEnvironment, action);
        }

        /// <summary>
        /// Always posted, so the action runs after the caller returns, even on the game thread.
        /// </summary>
        public static Task MarshalAsync(IThreadEnvironment environment, Action action)
        {
            var source = new TaskCompletionSource<Unit>();
            environment.SynchronizationContext.Post(_ =>
            {
                try
                {
                    action();
                    source.SetResult(Unit.Nothing);
                }
                catch (Exception e)
                {
                    source.SetException(e);
                }
            }, null);
            return source.Task;
        }

        public static Task MarshalAsync(IThreadEnvironment environment, Func<Task> action)
        {
            var source = new TaskCompletionSource<Task>();
            environment.SynchronizationContext.Post(_ =>
            {
                try
                {
                    source.SetResult(action());
                }
                catch (Exception e)
                {
                    source.SetException(e);
                }
            }, null);
            return source.Task.Unwrap();
        }
    }
}
