/*
 * Plain Exception with two constructors: a message alone, or a message plus the inner exception it
 * wraps.
 */
using System;

namespace Slots.Common.Exceptions
{
    public class AnalyticException : Exception
    {
        public AnalyticException(string message) : base(message)
        {
        }

        public AnalyticException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
