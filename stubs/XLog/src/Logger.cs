// A stand-in for the XLog library (no registry serves it): writes entries of one tag to its config.
using System;

namespace XLog
{
    public class Logger
    {
        private readonly string _tag;
        private readonly LogConfig _config;

        internal Logger(string tag, LogConfig config)
        {
            _tag = tag;
            _config = config;
        }

        public bool IsEnabled(LogLevel level)
        {
            return _config.IsLevelEnabled(level);
        }

        public void Log(LogLevel level, string message, Exception ex = null)
        {
            Log(level, 0, message, ex);
        }

        public void Trace(string message, Exception ex = null)
        {
            Log(LogLevel.Trace, 0, message, ex);
        }

        public void Trace(long category, string message, Exception ex)
        {
            Log(LogLevel.Trace, category, message, ex);
        }

        public void Debug(string message, Exception ex = null)
        {
            Log(LogLevel.Debug, 0, message, ex);
        }

        public void Debug(long category, string message, Exception ex)
        {
            Log(LogLevel.Debug, category, message, ex);
        }

        public void Info(string message, Exception ex = null)
        {
            Log(LogLevel.Info, 0, message, ex);
        }

        public void Info(long category, string message, Exception ex)
        {
            Log(LogLevel.Info, category, message, ex);
        }

        public void Warn(string message, Exception ex = null)
        {
            Log(LogLevel.Warn, 0, message, ex);
        }

        public void Warn(long category, string message, Exception ex)
        {
            Log(LogLevel.Warn, category, message, ex);
        }

        public void WarnFormat(string format, params object[] args)
        {
            Log(LogLevel.Warn, 0, string.Format(format, args), null);
        }

        public void Error(string message, Exception ex = null)
        {
            Log(LogLevel.Error, 0, message, ex);
        }

        public void Error(long category, string message, Exception ex)
        {
            Log(LogLevel.Error, category, message, ex);
        }

        public void Fatal(string message, Exception ex = null)
        {
            Log(LogLevel.Fatal, 0, message, ex);
        }

        public void Fatal(long category, string message, Exception ex)
        {
            Log(LogLevel.Fatal, category, message, ex);
        }

        private void Log(LogLevel level, long category, string message, Exception ex)
        {
            if (!_config.IsEnabled)
            {
                return;
            }
            _config.Write(new LogEntry
            {
                Time = DateTime.Now,
                Level = level,
                Tag = _tag,
                Category = category,
                Message = message,
                Exception = ex
            });
        }
    }
}
