// A plain stand-in of the Android API (no Android runs here).
using System;

namespace Android.App
{
    [Flags]
    public enum PendingIntentFlags
    {
        CancelCurrent = 0x10000000,
        UpdateCurrent = 0x8000000,
    }
}
