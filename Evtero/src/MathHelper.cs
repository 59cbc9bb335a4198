/*
 * Small float helpers for blending, bounding and converting angles, plus an integer modulo that
 * stays non-negative for negative values.
 */
namespace Evtero
{
    public static class MathHelper
    {
        public static float LinearInterpolation(float from, float to, float amount)
        {
            return from + (to - from) * amount;
        }

        public static float Clamp(float value, float min, float max)
        {
            return value < min ? min : (value > max ? max : value);
        }

        public static float ToRadians(float degrees)
        {
            return degrees * (float)(System.Math.PI / 180.0);
        }

        /// <summary>
        /// value modulo count, with inverse = 1 / count given by the caller; always in [0, count).
        /// </summary>
        public static int Mod(int value, int count, double inverse)
        {
            // Flooring the quotient makes negatives wrap: Mod(-7, 3, 1/3.0) floors -2.33 to -3,
            // giving -7 - (-3 * 3) = 2.
            int result = value - (int)System.Math.Floor(value * inverse) * count;
            // The two corrections catch a quotient that rounding in value * inverse has put one
            // step off, for example when 3 * inverse comes out just under 1.
            if (result < 0)
            {
                result += count;
            }
            else if (result >= count)
            {
                result -= count;
            }
            return result;
        }
    }
}
