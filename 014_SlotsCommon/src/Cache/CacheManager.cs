using System.Collections.Concurrent;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Slots.Common.Cache
{
    /// <summary>
    /// Keeps downloaded content (images, in-app message art) for the run: clients made with its
    /// HttpMessageHandler get a repeated GET answered from the kept copy.
    /// </summary>
    public class CacheManager
    {
        public CacheManager()
        {
            HttpMessageHandler = new CachingHandler(new HttpClientHandler());
        }

        public HttpMessageHandler HttpMessageHandler { get; private set; }

        private class CachingHandler : DelegatingHandler
        {
            private readonly ConcurrentDictionary<string, byte[]> _contents = new ConcurrentDictionary<string, byte[]>();

            public CachingHandler(HttpMessageHandler inner) : base(inner)
            {
            }

            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                var key = request.RequestUri.ToString();
                byte[] content;
                if (request.Method == HttpMethod.Get && _contents.TryGetValue(key, out content))
                {
                    return new HttpResponseMessage(HttpStatusCode.OK) { Content = new ByteArrayContent(content), RequestMessage = request };
                }

                var response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
                if (request.Method == HttpMethod.Get && response.IsSuccessStatusCode)
                {
                    content = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    _contents[key] = content;
                    var headers = response.Content.Headers;
                    response.Content = new ByteArrayContent(content);
                    foreach (var header in headers)
                    {
                        response.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                }
                return response;
            }
        }
    }
}
