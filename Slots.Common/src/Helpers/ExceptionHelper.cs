using System;
using System.Text;

namespace Slots.Common.Helpers
{
    public static class ExceptionHelper
    {
        /// <summary>
        /// The exception's type, message and stack trace, followed by those of each inner exception.
        /// </summary>
        public static string GetExceptionDescription(Exception exception)
        {
            var description = new StringBuilder();
            for (var current = exception; current != null; current = current.InnerException)
            {
                if (current != exception)
                {
                    description.AppendLine("--- Inner exception ---");
                }
                description.AppendLine(current.GetType().FullName + ": " + current.Message);
                description.AppendLine(current.StackTrace);
            }
            return description.ToString();
        }
    }
}
