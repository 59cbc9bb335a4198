using System;

namespace Core
{
    /// <summary>
    /// Base of the application's own failures, which callers catch as one kind.
    /// </summary>
    public abstract class AppException : Exception
    {
        protected AppException(string message) : base(message)
        {
        }

        protected AppException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
