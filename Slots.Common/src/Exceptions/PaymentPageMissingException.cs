/*
 * Plain Exception that takes only a caller-supplied message.
 */
using System;

namespace Slots.Common.Exceptions
{
    public class PaymentPageMissingException : Exception
    {
        public PaymentPageMissingException(string message) : base(message)
        {
        }
    }
}
