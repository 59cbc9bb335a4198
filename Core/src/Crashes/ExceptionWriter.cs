/*
 * Formats an exception chain outermost first. Each level gets its type name and message, then its
 * stack trace through FormatStackTrace, or NoStackTrace when it has none, with a marker line
 * before each inner exception. Subclasses override those two members.
 */
using System;
using System.Text;

namespace Core.Crashes
{
    /// <summary>
    /// Writes an exception and its inner exceptions as the text of a crash report.
    /// </summary>
    public class ExceptionWriter
    {
        protected virtual string NoStackTrace
        {
            get { return string.Empty; }
        }

        protected virtual string FormatStackTrace(string stackTrace)
        {
            return stackTrace;
        }

        public string Write(Exception exception)
        {
            var builder = new StringBuilder();
            for (var e = exception; e != null; e = e.InnerException)
            {
                if (e != exception)
                {
                    builder.AppendLine("--- Inner exception ---");
                }
                builder.AppendFormat("{0}: {1}", e.GetType().FullName, e.Message).AppendLine();
                builder.AppendLine(string.IsNullOrEmpty(e.StackTrace) ? NoStackTrace : FormatStackTrace(e.StackTrace));
            }
            return builder.ToString();
        }
    }
}
