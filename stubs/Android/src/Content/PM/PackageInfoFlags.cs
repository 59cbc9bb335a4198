// A plain stand-in of the Android API (no Android runs here).
using System;

namespace Android.Content.PM
{
    [Flags]
    public enum PackageInfoFlags
    {
        Signatures = 64,
        MetaData = 128,
    }
}
