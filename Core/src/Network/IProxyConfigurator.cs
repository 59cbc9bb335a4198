using System.Net.Http;

namespace Core.Network
{
    public interface IProxyConfigurator
    {
        /// <summary>
        /// Points a new HTTP handler at the device's current proxy.
        /// </summary>
        void Configure(HttpClientHandler handler);
    }
}
