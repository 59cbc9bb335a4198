// A plain stand-in of the Android API (no Android runs here): one argument of a JNI call.
using System;

namespace Android.Runtime
{
    public struct JValue
    {
        private readonly long _value;

        public JValue(bool value)
        {
            _value = value ? 1 : 0;
        }

        public JValue(int value)
        {
            _value = value;
        }

        public JValue(long value)
        {
            _value = value;
        }

        public JValue(float value)
        {
            _value = BitConverter.SingleToInt32Bits(value);
        }

        public JValue(IntPtr handle)
        {
            _value = handle;
        }

        /// <summary>
        /// An object with no Java peer is passed as a handle of its own.
        /// </summary>
        public JValue(IJavaObject value)
        {
            _value = JNIEnv.ToHandle(value);
        }

        internal long Value
        {
            get { return _value; }
        }
    }
}
