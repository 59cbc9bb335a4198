// A plain stand-in of the Android API (no Android runs here).
using System;

namespace Java.Util
{
    public class Date : Java.Lang.Object
    {
        public Date()
        {
            Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        public long Time { get; set; }
    }
}
