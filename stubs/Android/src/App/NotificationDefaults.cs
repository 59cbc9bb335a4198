// A plain stand-in of the Android API (no Android runs here).
using System;

namespace Android.App
{
    [Flags]
    public enum NotificationDefaults
    {
        Sound = 1,
        Vibrate = 2,
    }
}
