// A plain stand-in of the Android API (no Android runs here).
using System;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        ReorderToFront = 0x20000,
        ClearTop = 0x4000000,
        NewTask = 0x10000000,
    }
}
