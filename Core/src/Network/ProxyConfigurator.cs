/*
 * Applies the monitor's current proxy to a new handler, and turns UseProxy off when there is none.
 */
using System.Net.Http;

namespace Core.Network
{
    public class ProxyConfigurator : IProxyConfigurator
    {
        private readonly IProxyStatusMonitor _proxyStatusMonitor;

        public ProxyConfigurator(IProxyStatusMonitor proxyStatusMonitor)
        {
            _proxyStatusMonitor = proxyStatusMonitor;
        }

        public void Configure(HttpClientHandler handler)
        {
            var proxy = _proxyStatusMonitor.Proxy;
            handler.UseProxy = proxy != null;
            handler.Proxy = proxy;
        }
    }
}
