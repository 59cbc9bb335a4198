using System;
using System.Net;

namespace Core
{
    /// <summary>
    /// A request that got no usable reply: a transport failure, a timeout or an HTTP error status.
    /// </summary>
    public class NoResponseException : AppException
    {
        public readonly string Uri;
        public readonly bool IsLocalException;
        public readonly HttpStatusCode StatusCode;

        public NoResponseException(string message) : base(message)
        {
        }

        public NoResponseException(string message, Exception inner, string uri, bool isLocalException, HttpStatusCode statusCode)
            : base(message, inner)
        {
            Uri = uri;
            IsLocalException = isLocalException;
            StatusCode = statusCode;
        }
    }
}
