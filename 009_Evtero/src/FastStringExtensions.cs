using System;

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
        /// The member's name, as enum.ToString() gives it.
        /// </summary>
        public static FastString ToFastString(this Enum value)
        {
            return FastString.Make(value.ToString());
        }
    }
}
