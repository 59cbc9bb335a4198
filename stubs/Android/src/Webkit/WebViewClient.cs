// A plain stand-in of the Android API (no Android runs here): what a web view tells its client.
using System;
using Android.Runtime;

namespace Android.Webkit
{
    public class WebViewClient : Java.Lang.Object
    {
        public WebViewClient()
        {
        }

        protected WebViewClient(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }
}
