// A plain stand-in of the Android API (no Android runs here).
using System;

namespace Android.Util
{
    [Flags]
    public enum Base64Flags
    {
        Default = 0,
        NoPadding = 1,
        NoWrap = 2,
        Crlf = 4,
        UrlSafe = 8,
    }
}
