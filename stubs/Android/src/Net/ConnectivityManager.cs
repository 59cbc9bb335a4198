// A plain stand-in of the Android API (no Android runs here): the network state of this machine.
using System.Linq;
using System.Net.NetworkInformation;

namespace Android.Net
{
    public class ConnectivityManager : Java.Lang.Object
    {
        public const string ConnectivityAction = "android.net.conn.CONNECTIVITY_CHANGE";

        /// <summary>
        /// Null when no interface other than loopback is up, as Android gives null with no network.
        /// </summary>
        public NetworkInfo ActiveNetworkInfo
        {
            get
            {
                var up = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n =>
                    n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
                if (up == null)
                {
                    return null;
                }
                return new NetworkInfo(up.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 ? ConnectivityType.Wifi : ConnectivityType.Ethernet);
            }
        }
    }
}
