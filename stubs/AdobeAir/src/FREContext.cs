// A plain stand-in of the Adobe AIR native extension API (no AIR runs here): the context an
// extension's functions are called in.
using System;
using Android.Runtime;

namespace Com.Adobe.Fre
{
    [Register("com/adobe/fre/FREContext", DoNotGenerateAcw = true)]
    public abstract class FREContext : Java.Lang.Object
    {
        protected FREContext(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }
}
