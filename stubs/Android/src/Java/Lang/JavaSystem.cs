// A plain stand-in of the Android API (no Android runs here): java.lang.System.
using System;

namespace Java.Lang
{
    public static class JavaSystem
    {
        public static long CurrentTimeMillis()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }
    }
}
