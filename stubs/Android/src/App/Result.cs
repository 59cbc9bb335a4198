// A plain stand-in of the Android API (no Android runs here).
namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        FirstUser = 1,
        Ok = -1,
    }
}
