// A plain stand-in of the Android API (no Android runs here).
using System;

namespace Android.App
{
    [Flags]
    public enum NotificationFlags
    {
        AutoCancel = 16,
    }
}
