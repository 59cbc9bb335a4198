using System;

namespace Slots.Common.Exceptions
{
    public class ApiRequestException : Exception
    {
        public ApiRequestException(string message, long errorCode) : base(message)
        {
            ErrorCode = errorCode;
        }

        /// <summary>
        /// The error code of the server's reply.
        /// </summary>
        public long ErrorCode { get; private set; }
    }
}
