// A stand-in for the XLog library (no registry serves it): one entry handed to the formatters.
using System;

namespace XLog
{
    public class LogEntry
    {
        public DateTime Time;
        public LogLevel Level;
        public string Tag;
        public long Category;
        public string Message;
        public Exception Exception;
    }
}
