using System;
using System.Reflection;

namespace Slots.Common.Helpers
{
    public static class EnumExtensions
    {
        /// <summary>
        /// The member's Value attribute, or its name when it has none.
        /// </summary>
        public static string String(this Enum value)
        {
            var name = value.ToString();
            var field = value.GetType().GetField(name, BindingFlags.Public | BindingFlags.Static);
            var attribute = field == null ? null : field.GetCustomAttribute<ValueAttribute>();
            return attribute == null ? name : attribute.Value;
        }
    }
}
