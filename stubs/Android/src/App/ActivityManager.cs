// A plain stand-in of the Android API (no Android runs here): the memory this process may still use.
using System;

namespace Android.App
{
    public class ActivityManager : Java.Lang.Object
    {
        public void GetMemoryInfo(MemoryInfo outInfo)
        {
            var info = GC.GetGCMemoryInfo();
            outInfo.TotalMem = info.TotalAvailableMemoryBytes;
            outInfo.AvailMem = Math.Max(0, info.TotalAvailableMemoryBytes - info.MemoryLoadBytes);
        }

        public class MemoryInfo : Java.Lang.Object
        {
            public long AvailMem;
            public long TotalMem;
        }
    }
}
