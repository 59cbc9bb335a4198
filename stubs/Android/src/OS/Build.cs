// A plain stand-in of the Android API (no Android runs here): the device's make and OS version,
// taken from this machine.
using System;

namespace Android.OS
{
    public static class Build
    {
        public static readonly string Manufacturer = "unknown";
        public static readonly string Model = System.Environment.MachineName;
        public static readonly string Serial = "unknown";

        public static class VERSION
        {
            public static readonly string Release = System.Environment.OSVersion.Version.ToString();
        }
    }
}
