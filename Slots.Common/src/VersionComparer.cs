using System;

namespace Slots.Common
{
    /// <summary>
    /// Compares application versions such as "2.10.1" part by part; a missing part counts as 0.
    /// </summary>
    public static class VersionComparer
    {
        /// <summary>
        /// Below 0 when the first version is older, 0 when equal, above 0 when newer. Parts that
        /// are not numbers compare as text.
        /// </summary>
        public static int CompareVersions(string first, string second)
        {
            var firstParts = (first ?? string.Empty).Split('.');
            var secondParts = (second ?? string.Empty).Split('.');
            var count = Math.Max(firstParts.Length, secondParts.Length);
            for (int i = 0; i < count; i++)
            {
                var a = i < firstParts.Length ? firstParts[i].Trim() : "0";
                var b = i < secondParts.Length ? secondParts[i].Trim() : "0";
                long numberA, numberB;
                int result;
                if (long.TryParse(a.Length == 0 ? "0" : a, out numberA) && long.TryParse(b.Length == 0 ? "0" : b, out numberB))
                {
                    result = numberA.CompareTo(numberB);
                }
                else
                {
                    result = string.CompareOrdinal(a, b);
                }
                if (result != 0)
                {
                    return result;
                }
            }
            return 0;
        }
    }
}
