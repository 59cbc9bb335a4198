using System;
using System.Net;
using System.Runtime.ExceptionServices;

namespace Core.Http
{
    /// <summary>
    /// Outcome of one HttpRequest: the reply's result, or the failure that EnsureSuccess rethrows.
    /// </summary>
    public class HttpResponse<T>
    {
        private T _result;
        private ExceptionDispatchInfo _exceptionInfo;

        public HttpResponse(HttpRequest request)
        {
            Request = request;
        }

        public HttpRequest Request { get; private set; }

        /// <summary>
        /// Zero when no reply came.
        /// </summary>
        public HttpStatusCode StatusCode { get; internal set; }

        /// <summary>
        /// Milliseconds from sending to the end of reading the reply.
        /// </summary>
        public long ResponseTime { get; internal set; }

        /// <summary>
        /// True when the failure happened on this side (no connection, timeout), false when the
        /// server answered with an error status.
        /// </summary>
        public bool IsLocalException { get; private set; }

        internal void SetResult(T result)
        {
            _result = result;
        }

        internal void SetException(Exception e, bool isLocalException)
        {
            _exceptionInfo = ExceptionDispatchInfo.Capture(e);
            IsLocalException = isLocalException;
        }

        public void EnsureSuccess()
        {
            if (_exceptionInfo != null)
            {
                _exceptionInfo.Throw();
            }
        }

        public T GetResult()
        {
            EnsureSuccess();
            return _result;
        }

        public override string ToString()
        {
            var outcome = _exceptionInfo != null ? _exceptionInfo.SourceException.Message : Convert.ToString(_result);
            return string.Format("{0} {1} -> {2} in {3}ms: {4}", Request.Method, Request.Uri, (int)StatusCode, ResponseTime, outcome);
        }
    }
}
