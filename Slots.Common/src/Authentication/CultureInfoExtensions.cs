using System;
using System.Globalization;

namespace Slots.Common.Authentication
{
    public static class CultureInfoExtensions
    {
        /// <summary>
        /// The culture's two-letter country code ("US" for en-US); empty for a culture with no
        /// country (the invariant or a neutral one).
        /// </summary>
        public static string GetCountry(this CultureInfo culture)
        {
            try
            {
                return string.IsNullOrEmpty(culture.Name) || culture.IsNeutralCulture ? string.Empty : new RegionInfo(culture.Name).TwoLetterISORegionName;
            }
            catch (ArgumentException)
            {
                return string.Empty;
            }
        }
    }
}
