/*
 * Exception for API failures that carries the request URI and server error code, plus ExPair
 * mappings that let callers turn specific codes into more specific exceptions.
 */
using System;
using Core;

namespace ApiCommunication.Exceptions
{
	public class ApiResponseException : AppException
	{
		public readonly string Uri;
	    /// <summary>
	    /// Stays 0 when built from the message-only constructors.
	    /// </summary>
	    public readonly long ErrorCode; 

		public ApiResponseException(string message) : base(message)
        {
        }

		public ApiResponseException(string message, string uri)
			: base(message)
        {
            Uri = uri;
        }

		public ApiResponseException(string uri, long errorCode)
            : base("Server returned following error code: " + errorCode)
        {
            Uri = uri;
            ErrorCode = errorCode;
        }

		public ApiResponseException(string message, Exception inner, string uri, long errorCode)
			: base(message, inner)
        {
            Uri = uri;
            ErrorCode = errorCode;
        }

        /// <summary>
        /// Throws the mapped exception of the first pair whose Code equals ErrorCode; if none
        /// matches it returns normally and the caller keeps this exception.
        /// </summary>
        public void TryWrap(params ExPair[] exPairs)
        {
            foreach (var exPair in exPairs)
            {
                if (exPair.Code != ErrorCode) continue;
                throw exPair.ExceptionFunc(this);
            }
        }
    }

    public class ExPair
    {
        public int Code { get; private set; }
        public Func<ApiResponseException, ApiResponseException> ExceptionFunc { get; private set; }

        public ExPair(int code, Func<ApiResponseException, ApiResponseException> exceptionFunc)
        {
            Code = code;
            ExceptionFunc = exceptionFunc;
        }
    }
}
