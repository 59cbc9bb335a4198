// A plain stand-in of the Android API (no Android runs here): who owns a JNI handle handed to a wrapper.
namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2,
        DoNotRegister = 16,
    }
}
