namespace Core.Network
{
    public interface INetworkStatusMonitor
    {
        /// <summary>
        /// The device's current network status.
        /// </summary>
        NetworkStatus Status { get; }
    }
}
