/*
 * Result of one API call: the HTTP response, the parsed UniformResponse when there is one, and an
 * optional failure stored with ExceptionDispatchInfo. EnsureSuccess and GetResult rethrow the
 * failure with its original stack trace on each call. GetResultSafe returns the result without
 * checking.
 */
using System;
using System.Runtime.ExceptionServices;
using Core.Http;

namespace ApiCommunication.Network
{
    public class ApiResponse<T>
    {
        private readonly UniformResponse<T> _result;
        /// <summary>
        /// Null means success; it is set only by the two constructors that take an exception.
        /// </summary>
        private readonly ExceptionDispatchInfo _exceptionInfo;
        public RpcAddress RpcAddress;
        public readonly HttpResponse<string> HttpResponse;

        public ApiResponse(RpcAddress rpcAddress, HttpResponse<string> httpResponse, UniformResponse<T> result)
        {
            RpcAddress = rpcAddress;
            HttpResponse = httpResponse;
            _result = result;
            _exceptionInfo = null;
        }

        public ApiResponse(RpcAddress rpcAddress, HttpResponse<string> httpResponse, UniformResponse<T> result, Exception e)
        {
            RpcAddress = rpcAddress;
            HttpResponse = httpResponse;
            _result = result;
            _exceptionInfo = ExceptionDispatchInfo.Capture(e);
        }

        public ApiResponse(RpcAddress rpcAddress, HttpResponse<string> httpResponse, Exception e)
        {
            RpcAddress = rpcAddress;
            HttpResponse = httpResponse;
            // No result in this case, so GetResultSafe returns null.
            _exceptionInfo = ExceptionDispatchInfo.Capture(e);
        }

        public void EnsureSuccess()
        {
            if (_exceptionInfo != null)
            {
                _exceptionInfo.Throw();
            }
        }

        public UniformResponse<T> GetResult()
        {
            EnsureSuccess();
            return _result;
        }

        public UniformResponse<T> GetResultSafe()
        {
            return _result;
        }
    }
}
