// A plain stand-in of the Android API (no Android runs here): no Java calls back, so the
// callback is handed back as it is.
using System;

namespace Android.Runtime
{
    public static class JNINativeWrapper
    {
        public static Delegate CreateDelegate(Delegate dlg)
        {
            return dlg;
        }
    }
}
