// A plain stand-in of the Android API (no Android runs here): a point in time that fields move.
using System;

namespace Java.Util
{
    public class Calendar : Java.Lang.Object
    {
        public static Calendar Instance
        {
            get { return new Calendar { TimeInMillis = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() }; }
        }

        public long TimeInMillis { get; set; }

        public void Add(CalendarField field, int amount)
        {
            switch (field)
            {
                case CalendarField.Millisecond:
                    TimeInMillis += amount;
                    break;
                default:
                    throw new ArgumentException("Unsupported field: " + field);
            }
        }
    }
}
