using System;
using System.Threading.Tasks;

namespace Evtero
{
    /// <summary>
    /// Calls on delegates and objects that may be null.
    /// </summary>
    public static class DelegateExtensions
    {
        public static void SafeInvoke(this Action action)
        {
            if (action != null)
            {
                action();
            }
        }

        public static void SafeInvoke<T>(this Action<T> action, T arg)
        {
            if (action != null)
            {
                action(arg);
            }
        }

        public static void SafeInvoke<T1, T2>(this Action<T1, T2> action, T1 arg1, T2 arg2)
        {
            if (action != null)
            {
                action(arg1, arg2);
            }
        }

        /// <summary>
        /// A null function gives default(T).
        /// </summary>
        public static T SafeInvoke<T>(this Func<T> func)
        {
            return func != null ? func() : default(T);
        }

        /// <summary>
        /// A null function gives a completed task, so the result can always be awaited.
        /// </summary>
        public static Task SafeInvoke(this Func<Task> func)
        {
            return func != null ? func() : Task.CompletedTask;
        }

        public static void DisposeIfNotNull(this IDisposable disposable)
        {
            if (disposable != null)
            {
                disposable.Dispose();
            }
        }
    }
}
