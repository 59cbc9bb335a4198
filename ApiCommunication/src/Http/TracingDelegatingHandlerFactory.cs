/*
 * Creates a TracingHttpClientHandler around the given inner handler on each call to Create.
 */
using System.Net.Http;
using Core.Http;
using Core.Http.Dev;

namespace ApiCommunication.Http
{
    public class TracingDelegatingHandlerFactory : IDelegatingHandlerFactory
    {
        public DelegatingHandler Create(HttpMessageHandler innerHandler)
        {
			return new TracingHttpClientHandler { InnerHandler = innerHandler };
        }
    }
}
