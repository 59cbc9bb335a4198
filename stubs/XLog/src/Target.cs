// A stand-in for the XLog library (no registry serves it): where formatted lines go.
namespace XLog
{
    public abstract class Target
    {
        protected Target(IFormatter formatter)
        {
            Formatter = formatter;
        }

        public IFormatter Formatter { get; private set; }

        /// <summary>
        /// Formats the entry with the target's formatter, or with the config's one when the
        /// target has none.
        /// </summary>
        internal void Write(LogEntry entry, IFormatter defaultFormatter)
        {
            Write((Formatter ?? defaultFormatter).Format(entry));
        }

        protected abstract void Write(string line);

        public virtual void Flush()
        {
        }
    }
}
