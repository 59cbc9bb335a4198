// A plain stand-in of the Android API (no Android runs here): a connected network.
namespace Android.Net
{
    public class NetworkInfo : Java.Lang.Object
    {
        public NetworkInfo(ConnectivityType type)
        {
            Type = type;
        }

        public ConnectivityType Type { get; private set; }

        public bool IsConnectedOrConnecting
        {
            get { return true; }
        }
    }
}
