// A plain stand-in of the Android API (no Android runs here).
namespace Java.Util
{
    public enum CalendarField
    {
        Millisecond = 14,
    }
}
