// A plain stand-in of the Android API (no Android runs here): a boxed Java long.
using System.Globalization;

namespace Java.Lang
{
    public sealed class Long : Object
    {
        private readonly long _value;

        public Long(long value)
        {
            _value = value;
        }

        /// <summary>
        /// Decimal digits with an optional sign, as Java reads them; anything else throws.
        /// </summary>
        public static long ParseLong(string text)
        {
            long value;
            if (text == null || !long.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out value))
            {
                throw new NumberFormatException("For input string: \"" + text + "\"");
            }
            return value;
        }

        public long LongValue()
        {
            return _value;
        }

        public override string ToString()
        {
            return _value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
