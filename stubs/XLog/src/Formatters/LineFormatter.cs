// A stand-in for the XLog library (no registry serves it): one line per entry, exception included.
using System;
using System.Threading;

namespace XLog.Formatters
{
    public class LineFormatter : IFormatter
    {
        public string Format(LogEntry entry)
        {
            int index;
            var builder = FixedStringBuilderPool.Get(out index);
            try
            {
                builder.Append(entry.Time.ToString("yyyy-MM-dd HH:mm:ss.fff"))
                       .Append(" | ").Append(entry.Level.ToString().ToUpperInvariant())
                       .Append(" | ").Append(Thread.CurrentThread.ManagedThreadId)
                       .Append(" | ").Append(entry.Tag);
                if (entry.Category != 0)
                {
                    builder.Append(" | ").Append(entry.Category);
                }
                builder.Append(" | ").Append(entry.Message);
                if (entry.Exception != null)
                {
                    builder.Append(" --> ").Append(entry.Exception.ToString().Replace(Environment.NewLine, " | "));
                }
                return builder.ToString();
            }
            finally
            {
                FixedStringBuilderPool.Return(index, builder);
            }
        }
    }
}
