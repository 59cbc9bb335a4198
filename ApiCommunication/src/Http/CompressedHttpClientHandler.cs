/*
 * HTTP pipeline handler that, when the current settings enable compression, asks the server for
 * deflate or gzip and swaps a compressed response body for a decompressing wrapper. Settings are
 * fetched from the provider on each request, so a change takes effect on the next call. With
 * compression off, the request and response pass through untouched.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace ApiCommunication.Http
{
    public class CompressedHttpClientHandler : DelegatingHandler
    {
        readonly Core.Http.IHttpSettingsProvider _httpSettingsSource;

        public CompressedHttpClientHandler(HttpMessageHandler innerHandler, Core.Http.IHttpSettingsProvider httpSettingsSource)
            : base(innerHandler)
        {
            _httpSettingsSource = httpSettingsSource;
        }

        Core.Http.HttpSettings Settings
        {
            get { return _httpSettingsSource.GetHttpSettings(); }
        }

        protected override async Task<HttpResponseMessage> SendAsync(
            HttpRequestMessage request, System.Threading.CancellationToken cancellationToken)
        {
            if (Settings.IsCompressionEnabled)
            {
                // Both encodings are advertised; the response's Content-Encoding decides which
                // decoder is used.
                request.Headers.AcceptEncoding.Add(new StringWithQualityHeaderValue("deflate"));
                request.Headers.AcceptEncoding.Add(new StringWithQualityHeaderValue("gzip"));

                HttpResponseMessage response = await base.SendAsync(request, cancellationToken);

                // Any encoding other than these two leaves the content as received.
                if (response.Content.Headers.ContentEncoding.Contains("deflate"))
                {
                    // The stream is handed to the wrapper, which decompresses while the caller
                    // reads.
                    Stream stream = await response.Content.ReadAsStreamAsync();
                    var wrapper = new DeflateHttpContent(stream, response.Content.Headers);
                    response.Content = wrapper;
                }
                else if (response.Content.Headers.ContentEncoding.Contains("gzip"))
                {
                    Stream stream = await response.Content.ReadAsStreamAsync();
                    var wrapper = new GZipHttpContent(stream, response.Content.Headers);
                    response.Content = wrapper;
                }

                return response;
            }
            else
            {
                return await base.SendAsync(request, cancellationToken);
            }
        }
    }
}
