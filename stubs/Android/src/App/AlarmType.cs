// A plain stand-in of the Android API (no Android runs here).
namespace Android.App
{
    public enum AlarmType
    {
        RtcWakeup = 0,
        Rtc = 1,
    }
}
