// A plain stand-in of the Android API (no Android runs here): a Java exception.
using System;
using Android.Runtime;

namespace Java.Lang
{
    /// <summary>
    /// Registers its handle as a peer but ignores transfer, unlike Xamarin, which manages the JNI
    /// reference.
    /// </summary>
    public class Exception : System.Exception, IJavaObject
    {
        public Exception()
        {
        }

        public Exception(string message) : base(message)
        {
        }

        public Exception(IntPtr handle, JniHandleOwnership transfer)
        {
            SetHandle(handle, transfer);
        }

        public IntPtr Handle { get; private set; }

        protected virtual IntPtr ThresholdClass
        {
            get { return IntPtr.Zero; }
        }

        protected virtual Type ThresholdType
        {
            get { return typeof(Exception); }
        }

        protected void SetHandle(IntPtr value, JniHandleOwnership transfer)
        {
            Handle = value;
            Object.RegisterPeer(value, this);
        }
    }
}
