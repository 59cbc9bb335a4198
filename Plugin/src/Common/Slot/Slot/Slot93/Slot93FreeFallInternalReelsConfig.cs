/*
 * Replaces the reel easing curves. Starts use an exponential ease-out with doubled time, and stops
 * use a back-style ease-in-out with overshoot.
 */
namespace Plugin.Common.Slot.Slot.Slot93
{
    using System;

    using ReelsEngine;

    using Evtero;

    using XLog;

    internal class Slot93FreeFallInternalReelsConfig : Slot57InternalReelsConfig
    {
        public Slot93FreeFallInternalReelsConfig(IReelsConfig config)
            : base(config)
        {
        }

        public override Func<float, float, float, float> GetStartEasing(int reelIndex)
        {
            return (time, start, dx) =>
                {
                    time *= 2;
                    return Tweeners.Expo.EaseOut(time, start, dx);
                };
        }

        /// <summary>
        /// Time r runs from 0 to 1 and is doubled to split the curve into halves, and s becomes
        /// 0.75 * 1.525 in either branch. r = 0 gives x0, r = 0.5 gives x0 + dx / 2, and r = 1
        /// gives x0 + dx.
        /// </summary>
        public static float StopEasing(float r, float x0, float dx)
        {
            float s = 0.75f; // overshoot
            r *= 2;
            if (r < 1)
            {
                return dx / 2 * (r * r * (((s *= 1.525f) + 1) * r - s)) + x0;
            }

            return dx / 2 * ((r -= 2) * r * (((s *= 1.525f) + 1) * r + s) + 2) + x0;
        }

        public override Func<float, float, float, float> GetStopEasing(int reelIndex)
        {
            return StopEasing;
        }
    }
}
