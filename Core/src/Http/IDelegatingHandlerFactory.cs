using System.Net.Http;

namespace Core.Http
{
    /// <summary>
    /// Builds one link of an HttpClient's handler chain around the next handler.
    /// </summary>
    public interface IDelegatingHandlerFactory
    {
        DelegatingHandler Create(HttpMessageHandler innerHandler);
    }
}
