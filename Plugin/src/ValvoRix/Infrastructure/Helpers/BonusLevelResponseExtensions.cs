/*
 * Typed readers for a bonus response's additionalValues: one reads a single value with a fallback,
 * the other builds a list by casting each stored element.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Slots.Common.Plugin.Model;

namespace ValvoRix.Infrastructure.Helpers
{
    public static class BonusLevelResponseExtensions
    {
        public static T GetAdditionalValue<T>(this BonusLevelResponse source, string valueKey, T defaultValue = default(T))
        {
            if (source == null || source.additionalValues == null)
            {
                return defaultValue;
            }

            object value;
            // The stored object is cast straight to T, so a value of another type throws
            // InvalidCastException instead of returning the default. Only a missing key returns
            // defaultValue.
            return (source.additionalValues.TryGetValue(valueKey, out value)) ? (T)value : defaultValue;
        }

        public static List<T> GetAdditionalValueList<T>(this BonusLevelResponse source, string valueKey)
        {
            if (source == null || source.additionalValues == null)
            {
                return null;
            }

            object value;
            // Returns null, not an empty list, for a missing key or a null value. A stored
            // object[] {1, 2} with T int yields [1, 2], while a non-enumerable value or an element
            // of another type throws.
            return source.additionalValues.TryGetValue(valueKey, out value) && value != null ? ((IEnumerable)value).Cast<T>().ToList() : null;
        }
    }
}
