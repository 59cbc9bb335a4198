/*
 * Exception type whose two constructors pass a message, and optionally an inner exception,
 * straight to System.Exception.
 */
using System;

namespace Evtero.Src.Utils
{
    public class GuardException: System.Exception
    {
        public GuardException(string message): base(message)
        {
        }

        public GuardException(string message, System.Exception inner): base(message, inner)
        {
        }
    }
}
