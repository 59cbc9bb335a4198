// A plain stand-in of the Android API (no Android runs here).
namespace Android.Telephony
{
    public enum PhoneType
    {
        None = 0,
        Gsm = 1,
        Cdma = 2,
    }
}
