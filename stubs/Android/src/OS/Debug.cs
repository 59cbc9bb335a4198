// A plain stand-in of the Android API (no Android runs here): native heap use, read as this
// process's memory outside the managed heap.
using System.Diagnostics;

namespace Android.OS
{
    public static class Debug
    {
        public static long NativeHeapAllocatedSize
        {
            get
            {
                long native = Process.GetCurrentProcess().PrivateMemorySize64 - System.GC.GetTotalMemory(false);
                return native > 0 ? native : 0;
            }
        }
    }
}
