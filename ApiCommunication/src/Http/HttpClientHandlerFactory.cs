/*
 * Each Create call returns a new HttpClientHandler with its default settings.
 */
using System.Net.Http;

namespace ApiCommunication.Http
{
    public class HttpClientHandlerFactory : IHttpMessageHandlerFactory
    {
        public HttpClientHandler Create()
        {
            return new HttpClientHandler();
        }
    }
}
