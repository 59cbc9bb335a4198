using System;
using System.Linq;
using System.Reflection;

namespace Evtero
{
    public static class FastStringExtensions
    {
        public static FastString ToFastString(this string value)
        {
            return FastString.Make(value);
        }

        public static FastString Make(this string value)
        {
            return FastString.Make(value);
        }

        /// <summary>
        /// The member's [Value("...")] (Slots.Common.Helpers.ValueAttribute, found by its name, since
        /// the engine is built below that part), or its name when it has none.
        /// </summary>
        public static FastString ToFastString(this Enum value)
        {
            var name = value.ToString();
            var field = value.GetType().GetField(name, BindingFlags.Public | BindingFlags.Static);
            var attribute = field == null ? null : field.GetCustomAttributes(false).FirstOrDefault(a => a.GetType().Name == "ValueAttribute");
            return FastString.Make(attribute == null ? name : (string)attribute.GetType().GetProperty("Value").GetValue(attribute));
        }
    }
}
