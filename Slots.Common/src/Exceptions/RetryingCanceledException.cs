/*
 * Exception with a fixed message; its constructor takes no arguments.
 */
using System;

namespace Slots.Common.Exceptions
{
    public class RetryingCanceledException : Exception
    {
        public RetryingCanceledException() : base("The user canceled retrying the request")
        {
        }
    }
}
