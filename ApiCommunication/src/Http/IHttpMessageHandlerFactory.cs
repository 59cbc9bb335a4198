using System.Net.Http;

namespace ApiCommunication.Http
{
    /// <summary>
    /// Makes the innermost handler of an HttpClient, the one that sends over the network.
    /// </summary>
    public interface IHttpMessageHandlerFactory
    {
        HttpClientHandler Create();
    }
}
