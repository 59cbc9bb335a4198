// A plain stand-in of the Android API (no Android runs here): the machine's local time zone.
using System;

namespace Java.Util
{
    public class TimeZone : Java.Lang.Object
    {
        public static TimeZone Default
        {
            get { return new TimeZone(); }
        }

        /// <summary>
        /// Offset from UTC in milliseconds at the given time (milliseconds since 1970).
        /// </summary>
        public int GetOffset(long date)
        {
            var time = DateTimeOffset.FromUnixTimeMilliseconds(date).UtcDateTime;
            return (int)TimeZoneInfo.Local.GetUtcOffset(time).TotalMilliseconds;
        }
    }
}
