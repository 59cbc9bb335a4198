using System;

namespace Evtero
{
    /// <summary>
    /// Easing curves. Each takes (t, start, change) with t running from 0 to 1 and gives start at
    /// t = 0 and start + change at t = 1; time outside 0..1 carries the curve on. The
    /// OnUnitInterval forms take (t, min, max), the form of an action's time function.
    /// </summary>
    public static class Tweeners
    {
        public static class Quad
        {
            public static float EaseIn(float t, float b, float c)
            {
                return c * t * t + b;
            }

            public static float EaseInOnUnitInterval(float t, float min, float max)
            {
                return EaseIn(t, min, max - min);
            }

            public static float EaseOutOnUnitInterval(float t, float min, float max)
            {
                return -(max - min) * t * (t - 2) + min;
            }
        }

        public static class Cubic
        {
            public static float EaseInOut(float t, float b, float c)
            {
                t *= 2;
                if (t < 1)
                {
                    return c / 2 * t * t * t + b;
                }
                t -= 2;
                return c / 2 * (t * t * t + 2) + b;
            }
        }

        public static class Sine
        {
            public static float EaseOut(float t, float b, float c)
            {
                return c * (float)Math.Sin(t * Math.PI / 2) + b;
            }

            public static float EaseInOut(float t, float b, float c)
            {
                return -c / 2 * ((float)Math.Cos(Math.PI * t) - 1) + b;
            }
        }

        public static class Expo
        {
            public static float EaseOut(float t, float b, float c)
            {
                return t == 1 ? b + c : c * (1 - (float)Math.Pow(2, -10 * t)) + b;
            }
        }

        /// <summary>
        /// Curves that overshoot: EaseIn first pulls back below start, EaseInOut at both ends.
        /// </summary>
        public static class Back
        {
            private const float Overshoot = 1.70158f;

            public static float EaseIn(float t, float b, float c)
            {
                return c * t * t * ((Overshoot + 1) * t - Overshoot) + b;
            }

            public static float EaseInOut(float t, float b, float c)
            {
                const float s = Overshoot * 1.525f;
                t *= 2;
                if (t < 1)
                {
                    return c / 2 * (t * t * ((s + 1) * t - s)) + b;
                }
                t -= 2;
                return c / 2 * (t * t * ((s + 1) * t + s) + 2) + b;
            }
        }
    }
}
