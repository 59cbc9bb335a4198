// A plain stand-in of the Android API (no Android runs here).
namespace Android.Net.Wifi
{
    public class WifiManager : Java.Lang.Object
    {
        public WifiInfo ConnectionInfo
        {
            get { return new WifiInfo(); }
        }
    }
}
