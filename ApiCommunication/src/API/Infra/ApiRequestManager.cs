/*
 * Sends one RPC call over HTTP and turns transport, parsing and server-side failures into an
 * ApiResponse<T> that carries the exception instead of throwing it. Both MakeRawRequest overloads
 * go to MakeSafeRequestInternal. It logs the start, then resolves the URI and sends through
 * HttpService via ExecuteRequest, which records the reply in HttpResponseHolder. It then has the
 * address's ServerCommunicator parse the body in ProcessResponse. The carried exception is only
 * rethrown when the caller uses EnsureSuccess or GetResult, and full request and response dumps
 * are logged only when Trace is enabled.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using ApiCommunication.Exceptions;
using ApiCommunication.Http;
using ApiCommunication.Network;
using ApiCommunication.Utils;
using Core.Http;
using Newtonsoft.Json;
using XLog;

namespace ApiCommunication.API.Infra
{
	public class ApiRequestManager
	{
		private readonly IDtoFormatter _dtoFormatter;
        private readonly HttpService _httpService;
        private readonly IApiUriResolver _uriResolver;
        private static readonly Logger Log = LogManager.Default.GetLogger("ApiRequestManager");

        private static readonly long[] NoIgnoredErrorCodes = new long[1];
        /// <summary>
        /// Public list with the single code -705, which callers can pass as ignoredErrorCodes.
        /// </summary>
        public static readonly long[] IgnorableErrorCodes = new[] { (long) -705 };

	    public ApiRequestManager(IDtoFormatter dtoFormatter, HttpService httpService, IApiUriResolver uriResolver)
	    {
		    _dtoFormatter = dtoFormatter;
            _httpService = httpService;
            _uriResolver = uriResolver;
        }

        /// <summary>
        /// A response whose ErrorCode is in the list is returned without an ApiResponseException,
        /// though its IsSuccessful stays false.
        /// </summary>
        public Task<ApiResponse<T>> MakeRawRequest<T>(RpcAddress rpcAddress, object request, params long[] ignoredErrorCodes) where T : class
        {
            return MakeSafeRequestInternal<T>(rpcAddress, request, ignoredErrorCodes);
        }

        /// <summary>
        /// With ignoreAllErrorCodes true, no server error code adds an exception; transport and
        /// parse failures still do.
        /// </summary>
        public Task<ApiResponse<T>> MakeRawRequest<T>(RpcAddress rpcAddress, object request, bool ignoreAllErrorCodes = false) where T : class
        {
            return MakeSafeRequestInternal<T>(rpcAddress, request, NoIgnoredErrorCodes, ignoreAllErrorCodes);
        }

	    private async Task<ApiResponse<T>> MakeSafeRequestInternal<T>(RpcAddress rpcAddress, object request, long[] allowedErrorCodes, bool ignoreErrorCodes = false) where T : class
	    {
            OnStart(rpcAddress, request);
            var response = await ExecuteRequest(rpcAddress, request).ConfigureAwait(false);

            try
            {
                // Whatever EnsureSuccess throws is wrapped in a NoResponseException with the fixed
                // timeout message, keeping the original as the inner exception; the body is then
                // never parsed.
                response.EnsureSuccess();
            }
            catch (Exception networkException)
            {
                return new ApiResponse<T>(rpcAddress, response, new Core.NoResponseException("Http request timeout", networkException, response.Request.Uri, response.IsLocalException, response.StatusCode));
            }

            var responseString = response.GetResult();

            try
            {
                // ProcessResponse only throws InvalidResponseException, which the catch below
                // handles.
                var apiResponse = ProcessResponse<T>(rpcAddress, responseString);

                // Unless the address was made WithExpectNullData, a success without data is
                // treated like an unparseable body.
                if (!rpcAddress.ExpectNullData && apiResponse.IsSuccessful && apiResponse.Data == null && apiResponse.ErrorCode == 0L)
                {
                    throw new InvalidResponseException("Data = (null), but ErrorCode = 0");
                }

                // Runs before the acceptance check, so accepted error codes are still logged at
                // Error level.
                OnComplete(rpcAddress, request, response, apiResponse);

                // Example: with allowed {-705} and a response ErrorCode of -705, IndexOf gives 0
                // and no exception is attached; ErrorCode -1 gives -1, so an ApiResponseException
                // with -1 is attached next to the parsed result.
                if (apiResponse.IsSuccessful || ignoreErrorCodes || Array.IndexOf(allowedErrorCodes, apiResponse.ErrorCode) != -1)
                {
                    return new ApiResponse<T>(rpcAddress, response, apiResponse);
                }

                return new ApiResponse<T>(rpcAddress, response, apiResponse, new ApiResponseException(response.Request.Uri, apiResponse.ErrorCode));
            }
            catch (InvalidResponseException e)
            {
                OnInvalidResponse(rpcAddress, request, response, e);

                // No parsed result is attached, so GetResultSafe returns null; the message is the
                // parse error, a blank line, then the raw body.
                return new ApiResponse<T>(rpcAddress, response, new BadResponseException(e.Message + Environment.NewLine + Environment.NewLine + responseString));
            }
        }

        public object Deserialize(Type t, string responseString)
        {
            return _dtoFormatter.Deserialize(t, responseString);
        }

        private async Task<HttpResponse<string>> ExecuteRequest(RpcAddress rpcAddress, object request)
        {
            var resolvedUri = _uriResolver.Resolve(rpcAddress);
            var gameRequest = new HttpRequest(rpcAddress.HttpMethod, resolvedUri, request, rpcAddress.RequestPlacement, null);
            // Per-call client settings: the address's timeout only when it was set with
            // WithTimeout, and If-Modified-Since set to the current UTC time on GET.
            var response = await _httpService.GetStringResponse(gameRequest, default(CancellationToken),
                c =>
                {
                    if (rpcAddress.UseTimeout)
                    {
                        c.Timeout = rpcAddress.Timeout;
                    }

                    if (rpcAddress.HttpMethod == HttpMethod.Get)
                    {
                        c.DefaultRequestHeaders.IfModifiedSince = DateTime.UtcNow;
                    }
                }).ConfigureAwait(false);

            // Held before any success check, so failed replies appear in GetLastResponses too.
            HttpResponseHolder.HoldResponse(response);

            return response;
        }

	    /// <summary>
	    /// Tries the communicator's normal parser first; if that throws for any reason, it logs a
	    /// warning and tries the error parser, converting every exception from that second try into
	    /// InvalidResponseException.
	    /// </summary>
	    private UniformResponse<T> ProcessResponse<T>(RpcAddress rpcAddress, string responseString)
	    {
            try
            {
                return rpcAddress.ServerCommunicator.ProcessResponse<T>(t => Deserialize(t, responseString));
            }
            catch (Exception skipEx)
            {
                Log.Warn(LogCategory.Network, "ServerCommunicator unable to process response", skipEx);

                try
                {
                    return rpcAddress.ServerCommunicator.ProcessErrorResponse<T>(t => Deserialize(t, responseString));
                }
                catch (JsonException e)
                {
                    throw new InvalidResponseException(e.Message, e);
                }
                catch (InvalidResponseException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    throw new InvalidResponseException("Unexpected error occured.", e);
                }
            }
        }

        /// <summary>
        /// At Trace level the whole request is dumped as JSON; otherwise only the method name and
        /// request type are logged at Info.
        /// </summary>
        private void OnStart(RpcAddress rpcAddress, object request)
        {
            if (Log.IsEnabled(LogLevel.Trace))
            {
                Log.Trace(
                    LogCategory.Network,
                    string.Format("API request to [{0} - {3}]{1}{2}",
                    rpcAddress.RpcMethod, Environment.NewLine, ObjectDumper.Dump(request), TryGetCmd(request)));
            }
            else
            {
                Log.Info(
                    LogCategory.Network,
                    string.Format("API request to [{0} - {1}]",
                    rpcAddress.RpcMethod, TryGetCmd(request)));
            }
        }

	    /// <summary>
	    /// Failures go to Error with a full response dump at any log level; successes get a dump
	    /// only at Trace.
	    /// </summary>
	    private void OnComplete<T>(RpcAddress rpcAddress, object request, HttpResponse<string> response, UniformResponse<T> apiResponse)
	    {
            if (!apiResponse.IsSuccessful)
            {
                var resolvedUri = _uriResolver.Resolve(rpcAddress);
                Log.Error(
                    LogCategory.Network,
                    string.Format("API response from [{0} - {4}]. FAIL <?in {1}ms?>{2}{3}",
                    rpcAddress.RpcMethod, response.ResponseTime, Environment.NewLine, ObjectDumper.Dump(apiResponse), TryGetCmd(request)));
                return;
            }

            if (Log.IsEnabled(LogLevel.Trace))
            {
                Log.Trace(
                    LogCategory.Network,
                    string.Format("API response from [{0} - {4}]. OK in {1}ms {2}{3}",
                    rpcAddress.RpcMethod, response.ResponseTime, Environment.NewLine, ObjectDumper.Dump(apiResponse), TryGetCmd(request)));
            }
            else
            {
                Log.Info(
                    LogCategory.Network,
                    string.Format("API response from [{0} - {2}]. OK in {1}ms",
                    rpcAddress.RpcMethod, response.ResponseTime, TryGetCmd(request)));
            }
	    }

        private void OnInvalidResponse(RpcAddress rpcAddress, object request, HttpResponse<string> response, InvalidResponseException ex)
        {
            var resolvedUri = _uriResolver.Resolve(rpcAddress);
            var responseString = response.GetResult();
            Log.Error(
                LogCategory.Network,
                string.Format("Broken API response from [{0} - {1}]. FAIL <?in {2}ms ?>{3}{4}{3}{5}",
                rpcAddress.RpcMethod, TryGetCmd(request), response.ResponseTime, Environment.NewLine, ex.Message, responseString));
        }

        /// <summary>
        /// Labels the call with the request's runtime type name; a null request would throw here.
        /// </summary>
        private static string TryGetCmd(object request)
        {
            return request.GetType().Name;
        }
	}
}
