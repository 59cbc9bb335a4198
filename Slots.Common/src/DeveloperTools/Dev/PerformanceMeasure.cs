using System.Diagnostics;

namespace Slots.Common.DeveloperTools.Dev
{
    /// <summary>
    /// Times the app from the activity's creation; the activity restarts it on create and stops and
    /// resets it on destroy.
    /// </summary>
    public static class PerformanceMeasure
    {
        private static readonly Stopwatch Watch = new Stopwatch();

        public static void Restart()
        {
            Watch.Restart();
        }

        public static void Stop()
        {
            Watch.Stop();
        }

        public static void Reset()
        {
            Watch.Reset();
        }
    }
}
