using System;
using System.Globalization;

namespace Slots.Common.Utils
{
    /// <summary>
    /// How numbers are shown to the player: thousands separated by commas, long amounts shortened
    /// with K/M/B/T, timers as h:mm:ss.
    /// </summary>
    public static class StringExtensions
    {
        private static readonly string[] Suffixes = { "", "K", "M", "B", "T" };

        public static string ToCommaSeparatedString(this long value)
        {
            return value.ToString("#,0", CultureInfo.InvariantCulture);
        }

        public static string ToCommaSeparatedString(this ulong value)
        {
            return value.ToString("#,0", CultureInfo.InvariantCulture);
        }

        public static string ToCommaSeparatedString(this int value)
        {
            return ToCommaSeparatedString((long)value);
        }

        public static string ToCommaSeparatedString(this double value)
        {
            return value.ToString("#,0", CultureInfo.InvariantCulture);
        }

        public static string ToCommaSeparatedStringWithFractional(this double value)
        {
            return value.ToString("#,0.##", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The amount in the precise format while its whole part has at most maxDigits digits;
        /// beyond that divided by thousands with a suffix and fractionDigits decimals
        /// (12345 with 4 digits gives "12.3K").
        /// </summary>
        public static string ToShortenedString(this double value, int maxDigits = 4, int fractionDigits = 1, string precise = "#,0")
        {
            var format = precise.Trim('{', '}');
            var limit = Math.Pow(10, maxDigits);
            if (Math.Abs(value) < limit)
            {
                return value.ToString(format, CultureInfo.InvariantCulture);
            }

            var suffix = 0;
            var shortened = value;
            while (Math.Abs(shortened) >= limit && suffix < Suffixes.Length - 1)
            {
                shortened /= 1000;
                suffix++;
            }
            var factor = Math.Pow(10, fractionDigits);
            shortened = Math.Truncate(shortened * factor) / factor;
            return shortened.ToString("#,0." + new string('#', fractionDigits), CultureInfo.InvariantCulture) + Suffixes[suffix];
        }

        public static string ToShortenedString(this long value, int maxDigits = 4, int fractionDigits = 1, string precise = "#,0")
        {
            return ToShortenedString((double)value, maxDigits, fractionDigits, precise);
        }

        public static string ToShortenedString(this int value, int maxDigits = 4, int fractionDigits = 1, string precise = "#,0")
        {
            return ToShortenedString((double)value, maxDigits, fractionDigits, precise);
        }

        /// <summary>
        /// Milliseconds as h:mm:ss (never negative).
        /// </summary>
        public static string ToTimeString(this double milliseconds)
        {
            var time = TimeSpan.FromMilliseconds(Math.Max(0, milliseconds));
            return string.Format(CultureInfo.InvariantCulture, "{0}:{1:00}:{2:00}", (int)time.TotalHours, time.Minutes, time.Seconds);
        }
    }
}
