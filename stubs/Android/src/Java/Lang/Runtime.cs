// A plain stand-in of the Android API (no Android runs here): the process's managed memory as the Java runtime reports it.
using System;

namespace Java.Lang
{
    public class Runtime : Object
    {
        private static readonly Runtime Instance = new Runtime();

        public static Runtime GetRuntime()
        {
            return Instance;
        }

        public long TotalMemory()
        {
            return GC.GetGCMemoryInfo().HeapSizeBytes;
        }

        public long FreeMemory()
        {
            return System.Math.Max(0, TotalMemory() - GC.GetTotalMemory(false));
        }
    }
}
