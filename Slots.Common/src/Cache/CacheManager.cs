/*
 * Caches the bodies of successful GET responses in memory, keyed by full URI, for as long as the
 * object lives. Entries are never evicted or refreshed. The constructor wraps a plain
 * HttpClientHandler in CachingHandler, builds its own HttpClient on it, and exposes the same
 * handler so other clients share one cache. OpenStream fetches through that client synchronously,
 * so a URL read twice is downloaded once. StreamExists is OpenStream with the stream discarded.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Evtero.Storage;

namespace Slots.Common.Cache
{
    /// <summary>
    /// Keeps downloaded content (images, in-app message art) for the run: as a storage it opens a
    /// URL's content, and clients made with its HttpMessageHandler get a repeated GET answered
    /// from the kept copy.
    /// </summary>
    public class CacheManager : IStorage
    {
        private readonly HttpClient _client;

        public CacheManager()
        {
            HttpMessageHandler = new CachingHandler(new HttpClientHandler());
            // Passing false keeps the handler from being disposed along with this client, because
            // other clients built on HttpMessageHandler still use it.
            _client = new HttpClient(HttpMessageHandler, false);
        }

        public HttpMessageHandler HttpMessageHandler { get; private set; }

        /// <summary>
        /// The content at the URL, or null when it can't be had.
        /// </summary>
        public Stream OpenStream(string name)
        {
            // Blocks the calling thread on the async calls. Only an HttpRequestException, such as
            // a failed connection, becomes null; other exceptions, such as a timeout or a
            // malformed URL, still propagate.
            try
            {
                using (var response = _client.GetAsync(name).GetAwaiter().GetResult())
                {
                    // The body is copied into a MemoryStream before the response is disposed, so
                    // the caller owns the stream. A status outside 200–299 gives null.
                    return response.IsSuccessStatusCode
                        ? new MemoryStream(response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult())
                        : null;
                }
            }
            catch (HttpRequestException)
            {
                return null;
            }
        }

        public bool StreamExists(string name)
        {
            // Fetches the whole content, or its cached copy, only to test that it exists, then
            // disposes the stream at once.
            using (var stream = OpenStream(name))
            {
                return stream != null;
            }
        }

        private class CachingHandler : DelegatingHandler
        {
            /// <summary>
            /// Stores body bytes only. A cache hit always answers 200 with no content headers,
            /// whatever the original response carried.
            /// </summary>
            private readonly ConcurrentDictionary<string, byte[]> _contents = new ConcurrentDictionary<string, byte[]>();

            public CachingHandler(HttpMessageHandler inner) : base(inner)
            {
            }

            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                var key = request.RequestUri.ToString();
                byte[] content;
                // Only GET requests are served from the cache; every other method goes to the
                // inner handler.
                if (request.Method == HttpMethod.Get && _contents.TryGetValue(key, out content))
                {
                    return new HttpResponseMessage(HttpStatusCode.OK) { Content = new ByteArrayContent(content), RequestMessage = request };
                }

                // ConfigureAwait(false) keeps the continuation off the caller's synchronization
                // context, which OpenStream's blocking wait would otherwise hold.
                var response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
                if (request.Method == HttpMethod.Get && response.IsSuccessStatusCode)
                {
                    content = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    // Two simultaneous misses for one URL both download, and the later write
                    // replaces the earlier bytes.
                    _contents[key] = content;
                    // Reading the body used up the original content, so its headers, such as
                    // Content-Type, are kept and copied onto the replacement content.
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
