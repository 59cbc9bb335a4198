// A plain stand-in of the Android API (no Android runs here): since Android 6 apps are given this
// fixed address instead of the real one.
namespace Android.Net.Wifi
{
    public class WifiInfo : Java.Lang.Object
    {
        public string MacAddress
        {
            get { return "02:00:00:00:00:00"; }
        }
    }
}
