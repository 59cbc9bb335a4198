// A plain stand-in of the Android API (no Android runs here): a typed java.util.ArrayList handed
// over the JNI boundary.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Android.Runtime
{
    public static class JavaList<T>
    {
        public static IList<T> FromJniHandle(IntPtr handle, JniHandleOwnership transfer)
        {
            var items = JNIEnv.GetValue(handle, transfer) as IList;
            return items == null ? null : items.Cast<T>().ToList();
        }

        public static IntPtr ToLocalJniHandle(IList<T> items)
        {
            return items == null ? IntPtr.Zero : JNIEnv.NewLocalRef(new ArrayList(items.ToList()));
        }
    }
}
