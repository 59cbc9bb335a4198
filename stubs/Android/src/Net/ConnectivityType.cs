// A plain stand-in of the Android API (no Android runs here).
namespace Android.Net
{
    public enum ConnectivityType
    {
        Mobile = 0,
        Wifi = 1,
        Ethernet = 9,
    }
}
