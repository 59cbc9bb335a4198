// A plain stand-in of the Adobe AIR native extension API (no AIR runs here): an ActionScript value
// handed to Java; it lives in the JNI stand-in's table.
using System;
using Android.Runtime;

namespace Com.Adobe.Fre
{
    [Register("com/adobe/fre/FREObject", DoNotGenerateAcw = true)]
    public class FREObject : Java.Lang.Object
    {
        protected FREObject(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }
}
