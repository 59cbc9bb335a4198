/*
 * An immutable snapshot of whether the device has a connection.
 */
namespace Core.Network
{
    public class NetworkStatus
    {
        public NetworkStatus(bool isConnected)
        {
            IsConnected = isConnected;
        }

        public bool IsConnected { get; private set; }
    }
}
