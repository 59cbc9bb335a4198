using System.Net;

namespace Core.Network
{
    public interface IProxyStatusMonitor
    {
        /// <summary>
        /// The device's proxy for the current network.
        /// </summary>
        IWebProxy Proxy { get; }
    }
}
