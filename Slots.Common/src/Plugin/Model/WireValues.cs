using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Slots.Common.Plugin.Model
{
    /// <summary>
    /// Untyped reply values as the game reads them: whole numbers that fit an int become int
    /// (callers unbox them with (int)), arrays become lists. Newtonsoft leaves them long/JArray.
    /// </summary>
    internal static class WireValues
    {
        public static object Normalize(object value)
        {
            var array = value as JArray;
            if (array != null)
            {
                return Normalize(array.ToObject<List<object>>());
            }
            var token = value as JValue;
            if (token != null)
            {
                value = token.Value;
            }
            if (value is long)
            {
                var number = (long)value;
                if (number >= int.MinValue && number <= int.MaxValue)
                {
                    return (int)number;
                }
            }
            return value;
        }

        public static List<object> Normalize(List<object> values)
        {
            if (values != null)
            {
                for (var i = 0; i < values.Count; i++)
                {
                    values[i] = Normalize(values[i]);
                }
            }
            return values;
        }
    }
}
