using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using ApiCommunication.Http;
using Core.Http;
using Core.Network;

namespace Slots.Common
{
    /// <summary>
    /// Makes HttpClients: a network handler (pointed at the device's proxy when a configurator is
    /// given), wrapped by the delegating handlers in the order given, the first outermost.
    /// </summary>
    public class HttpClientFactory
    {
        private readonly IProxyConfigurator _proxyConfigurator;
        private readonly IHttpMessageHandlerFactory _handlerFactory;
        private readonly IDelegatingHandlerFactory[] _delegatingHandlerFactories;

        /// <summary>
        /// A plain network handler, no proxy and no delegating handlers.
        /// </summary>
        public HttpClientFactory() : this(null, new HttpClientHandlerFactory(), null, null)
        {
        }

        /// <summary>
        /// The settings are read by the delegating handlers themselves on each request.
        /// </summary>
        public HttpClientFactory(IProxyConfigurator proxyConfigurator, IHttpMessageHandlerFactory handlerFactory, IHttpSettingsProvider settingsProvider, IEnumerable<IDelegatingHandlerFactory> delegatingHandlerFactories)
        {
            _proxyConfigurator = proxyConfigurator;
            _handlerFactory = handlerFactory;
            _delegatingHandlerFactories = delegatingHandlerFactories == null ? new IDelegatingHandlerFactory[0] : delegatingHandlerFactories.ToArray();
        }

        public HttpClient Create()
        {
            return Create(null);
        }

        /// <summary>
        /// The handler goes innermost; a delegating handler without an inner one gets the network
        /// handler under it, so it sees every request. A complete handler stays the caller's: the
        /// client does not dispose it.
        /// </summary>
        public HttpClient Create(HttpMessageHandler handler)
        {
            var delegating = handler as DelegatingHandler;
            var ownsHandler = handler == null || (delegating != null && delegating.InnerHandler == null);
            if (ownsHandler)
            {
                var networkHandler = _handlerFactory.Create();
                if (_proxyConfigurator != null)
                {
                    _proxyConfigurator.Configure(networkHandler);
                }

                if (handler == null)
                {
                    handler = networkHandler;
                }
                else
                {
                    delegating.InnerHandler = networkHandler;
                }
            }

            for (var i = _delegatingHandlerFactories.Length - 1; i >= 0; i--)
            {
                handler = _delegatingHandlerFactories[i].Create(handler);
            }

            return new HttpClient(handler, ownsHandler || _delegatingHandlerFactories.Length > 0);
        }
    }
}
