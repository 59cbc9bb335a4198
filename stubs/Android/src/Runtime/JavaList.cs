// A plain stand-in of the Android API (no Android runs here): a java.util.ArrayList handed over
// the JNI boundary, kept as a copy in the JNIEnv's handle table.
using System;
using System.Collections;

namespace Android.Runtime
{
    public static class JavaList
    {
        public static IList FromJniHandle(IntPtr handle, JniHandleOwnership transfer)
        {
            return JNIEnv.GetValue(handle, transfer) as IList;
        }

        public static IntPtr ToLocalJniHandle(IList items)
        {
            return items == null ? IntPtr.Zero : JNIEnv.NewLocalRef(new ArrayList(items));
        }
    }
}
