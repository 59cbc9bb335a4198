using System;
using Core;

namespace Slots.Common.Exceptions
{
    public class SessionLostException : AppException
    {
        public SessionLostException(string message, long errorCode, bool isCritical, Exception inner = null) : base(message, inner)
        {
            ErrorCode = errorCode;
            IsCritical = isCritical;
        }

        public long ErrorCode { get; private set; }

        /// <summary>
        /// True when the session can't be restored by logging in again.
        /// </summary>
        public bool IsCritical { get; private set; }
    }
}
