// A stand-in for the XLog library (no registry serves it): the log levels, lowest first.
namespace XLog
{
    public enum LogLevel
    {
        Trace,
        Debug,
        Info,
        Warn,
        Error,
        Fatal
    }
}
