// A stand-in for the XLog library (no registry serves it): turns an entry into one line of text.
namespace XLog
{
    public interface IFormatter
    {
        string Format(LogEntry entry);
    }
}
