// A plain stand-in of the Android API (no Android runs here).
using System;

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 128,
        KeyboardHidden = 32,
        ScreenSize = 1024,
    }
}
