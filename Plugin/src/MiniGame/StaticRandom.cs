/*
 * Gives each thread its own lazily created Random. Seeds start from the tick count and are
 * incremented atomically per thread, so threads get distinct seeds.
 */
using System;
using System.Threading;

namespace Plugin.MiniGame
{
    public static class StaticRandom
    {
        private static int seed;

        private static ThreadLocal<Random> threadLocal = new ThreadLocal<Random>
            (() => new Random(Interlocked.Increment(ref seed)));

        static StaticRandom()
        {
            seed = Environment.TickCount;
        }

        public static Random Instance { get { return threadLocal.Value; } }
    }
}
