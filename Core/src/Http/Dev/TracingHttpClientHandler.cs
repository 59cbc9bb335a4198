/*
 * Wraps the next handler in an HttpClient's chain. It logs a debug line before each request and
 * another after it, with the status code or the failure and the elapsed milliseconds.
 */
using System.Diagnostics;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using XLog;

namespace Core.Http.Dev
{
    /// <summary>
    /// Debug aid: logs each request and its reply status and time.
    /// </summary>
    public class TracingHttpClientHandler : DelegatingHandler
    {
        private static readonly Logger Log = LogManager.Default.GetLogger("HttpTrace");

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Log.Debug(string.Format("--> {0} {1}", request.Method, request.RequestUri));
            var stopwatch = Stopwatch.StartNew();

            try
            {
                // ConfigureAwait(false) lets the continuation run without the caller's
                // synchronization context.
                var response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
                Log.Debug(string.Format("<-- {0} {1} {2} in {3}ms", request.Method, request.RequestUri, (int)response.StatusCode, stopwatch.ElapsedMilliseconds));
                return response;
            }
            catch (System.Exception e)
            {
                Log.Debug(string.Format("<-- {0} {1} failed in {2}ms", request.Method, request.RequestUri, stopwatch.ElapsedMilliseconds), e);
                // Rethrows the original exception, so callers see the failure unchanged after it
                // is logged.
                throw;
            }
        }
    }
}
