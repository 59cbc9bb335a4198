/*
 * Helpers for formatting display strings: comma-grouped numbers by way of ToCommaSeparatedString,
 * and names shortened with a trailing marker.
 */
using Slots.Common;
using Slots.Common.Utils;

namespace Plugin.Common
{
    public static class StringFormater
    {
        public static string StringSeparatedByCommaFromNumber(this int v)
        {
            return v.ToCommaSeparatedString();
        }

        public static string StringSeparatedByCommaFromNumber(this double v)
        {
            return v.ToCommaSeparatedString();
        }

        /// <summary>
        /// Returns an empty string for null and returns names within maxLength unchanged.
        /// </summary>
        public static string GetShortName(string name, int maxLength = 20, string changeMaxString = "...")
        {
            if (name == null)
            {
                return "";
            }

            if (name.Length > maxLength)
            {
                // The result never exceeds maxLength. Example: "abcdefghij" with length 6 and
                // "..." gives "abc...". If maxLength is shorter than the marker, the name is cut
                // with no marker added.
                return maxLength < changeMaxString.Length
                           ? name.Substring(0, maxLength)
                           : name.Substring(0, maxLength - changeMaxString.Length) + changeMaxString;
            }

            return name;
        }
    }
}
