/*
 * Times a block of code. Profile returns a disposable whose stopwatch starts when it is created,
 * so the expected use is a using block around the measured code. Disposing it stops the watch and
 * passes one formatted line to the caller's log action.
 */
using System;
using System.Diagnostics;

namespace Slots.Common.Helpers
{
    public static class StopwatchHelper
    {
        /// <summary>
        /// Times the block until disposed, then reports "name: N ms" to the log action.
        /// </summary>
        public static IDisposable Profile(string name, Action<string> log)
        {
            return new Measure(name, log);
        }

        private class Measure : IDisposable
        {
            private readonly string _name;
            private readonly Action<string> _log;
            /// <summary>
            /// Started here, inside Profile, so the time counted begins before the caller's block
            /// runs.
            /// </summary>
            private readonly Stopwatch _stopwatch = Stopwatch.StartNew();

            public Measure(string name, Action<string> log)
            {
                _name = name;
                _log = log;
            }

            public void Dispose()
            {
                _stopwatch.Stop();
                _log(string.Format("{0}: {1} ms", _name, _stopwatch.ElapsedMilliseconds));
            }
        }
    }
}
