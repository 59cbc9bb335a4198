// A plain stand-in of the Android API (no Android runs here): an object with a JNI handle.
using System;

namespace Android.Runtime
{
    public interface IJavaObject
    {
        IntPtr Handle { get; }
    }
}
