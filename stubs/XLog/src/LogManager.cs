// A stand-in for the XLog library (no registry serves it): hands out loggers bound to one config.
using XLog.Formatters;

namespace XLog
{
    public class LogManager
    {
        /// <summary>
        /// Until Init runs, Default holds a disabled config that writes nowhere.
        /// </summary>
        public static LogManager Default { get; private set; } = new LogManager(new LogConfig(new LineFormatter()));

        private LogManager(LogConfig config)
        {
            Config = config;
        }

        public LogConfig Config { get; private set; }

        /// <summary>
        /// Replaces Default; loggers taken from the previous manager keep the previous config.
        /// </summary>
        public static void Init(LogConfig config)
        {
            Default = new LogManager(config);
        }

        public Logger GetLogger(string tag, LogConfig config = null)
        {
            return new Logger(tag, config ?? Config);
        }

        public void Flush()
        {
            Config.Flush();
        }
    }
}
