/*
 * Turns an HttpRequest into an HttpRequestMessage, sends it on a fresh HttpClient and records the
 * status, body, failure and elapsed time in an HttpResponse. Request data goes either into a JSON
 * body or into escaped query-string pairs built from its serialized members. A failure counts as
 * local until the reply arrives; after that, an error status or a failure while reading the body
 * counts as a server-side failure.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Core.Http
{
    /// <summary>
    /// Sends HttpRequests over an HttpClient from the factory (one client per request, so each
    /// caller may set its timeout and headers) and keeps failures in the response.
    /// </summary>
    public class HttpService
    {
        private readonly Func<HttpClient> _httpClientFactory;

        public HttpService(Func<HttpClient> httpClientFactory)
        {
            _httpClientFactory = httpClientFactory;
        }

        /// <summary>
        /// Never throws: a transport failure, timeout or error status is stored in the response
        /// and rethrown by its EnsureSuccess.
        /// </summary>
        public async Task<HttpResponse<string>> GetStringResponse(HttpRequest request, CancellationToken cancellationToken, Action<HttpClient> configureClient)
        {
            var response = new HttpResponse<string>(request);
            var stopwatch = Stopwatch.StartNew();
            // Stays true until a reply arrives, so exceptions before that point (connecting,
            // timeout, cancellation, building the message) are marked local.
            var isLocal = true;

            try
            {
                using (var client = _httpClientFactory())
                using (var message = CreateMessage(request))
                {
                    if (configureClient != null)
                    {
                        configureClient(client);
                    }

                    using (var reply = await client.SendAsync(message, cancellationToken).ConfigureAwait(false))
                    {
                        isLocal = false;
                        response.StatusCode = reply.StatusCode;
                        var body = await reply.Content.ReadAsStringAsync().ConfigureAwait(false);
                        // The body is stored before the status check, so an error reply still
                        // carries it, though GetResult throws before returning it.
                        response.SetResult(body);

                        if (!reply.IsSuccessStatusCode)
                        {
                            response.SetException(new HttpRequestException(string.Format("{0} answered {1} ({2})", request.Uri, (int)reply.StatusCode, reply.ReasonPhrase)), false);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                response.SetException(e, isLocal);
            }
            finally
            {
                // Placed in finally, so ResponseTime is set on success and on every failure path.
                response.ResponseTime = stopwatch.ElapsedMilliseconds;
            }

            return response;
        }

        private static HttpRequestMessage CreateMessage(HttpRequest request)
        {
            var method = request.Method == HttpMethod.Get ? System.Net.Http.HttpMethod.Get : System.Net.Http.HttpMethod.Post;
            var uri = request.Uri;
            HttpContent content = null;

            if (request.Data != null)
            {
                if (request.Placement == RequestPlacement.QueryString)
                {
                    var query = ToQueryString(request.Data);
                    if (query.Length > 0)
                    {
                        // Joins with & when the URI already has a query; for example "/a?x=1" plus
                        // "y=2" gives "/a?x=1&y=2".
                        uri += (uri.Contains("?") ? "&" : "?") + query;
                    }
                }
                else
                {
                    // Any placement other than QueryString serializes the whole object as UTF-8
                    // JSON, even for a GET.
                    content = new StringContent(JsonConvert.SerializeObject(request.Data), Encoding.UTF8, "application/json");
                }
            }

            var message = new HttpRequestMessage(method, uri) { Content = content };
            if (request.Headers != null)
            {
                foreach (var header in request.Headers)
                {
                    // A header the request headers reject is skipped, because
                    // TryAddWithoutValidation returns false instead of throwing.
                    message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }

            return message;
        }

        /// <summary>
        /// The data's members as escaped name=value pairs; null members are left out.
        /// </summary>
        private static string ToQueryString(object data)
        {
            var pairs = new List<string>();
            // JObject.FromObject throws for data that does not serialize to an object, such as a
            // string or an array; GetStringResponse then stores that as a local failure.
            foreach (var property in JObject.FromObject(data).Properties())
            {
                if (property.Value.Type == JTokenType.Null)
                {
                    continue;
                }

                // Strings go in raw and other values use their compact JSON text; for example
                // {"a":"x y","b":[1,2]} gives a=x%20y&b=%5B1%2C2%5D.
                var value = property.Value.Type == JTokenType.String ? (string)property.Value : property.Value.ToString(Formatting.None);
                pairs.Add(Uri.EscapeDataString(property.Name) + "=" + Uri.EscapeDataString(value));
            }

            return string.Join("&", pairs);
        }
    }
}
