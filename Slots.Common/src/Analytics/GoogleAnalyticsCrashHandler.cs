using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Slots.Common.Exceptions;
using Slots.Common.Helpers;

namespace Slots.Common.Analytics
{
    /// <summary>
    /// Keeps the traces of failures raised after the game was disposed (unobserved
    /// GameDisposedExceptions, which the exception handler does not report), so they can be sent
    /// to analytics once a game runs again.
    /// </summary>
    public static class GoogleAnalyticsCrashHandler
    {
        private static readonly List<string> Traces = new List<string>();

        static GoogleAnalyticsCrashHandler()
        {
            TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;
        }

        /// <summary>
        /// The traces kept since the last call; they are handed out once.
        /// </summary>
        public static string[] GetTraces()
        {
            lock (Traces)
            {
                var traces = Traces.ToArray();
                Traces.Clear();
                return traces;
            }
        }

        private static void OnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            foreach (var exception in e.Exception.Flatten().InnerExceptions)
            {
                if (exception is GameDisposedException)
                {
                    lock (Traces)
                    {
                        Traces.Add(ExceptionHelper.GetExceptionDescription(exception));
                    }
                }
            }
        }
    }
}
