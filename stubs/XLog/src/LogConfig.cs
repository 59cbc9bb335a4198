// A stand-in for the XLog library (no registry serves it): the targets entries are written to.
using System.Collections.Generic;
using XLog.Targets;

namespace XLog
{
    public class LogConfig
    {
        private readonly IFormatter _formatter;
        private readonly List<TargetConfig> TargetConfigs = new List<TargetConfig>();
        private readonly object _lock = new object();

        public LogConfig(IFormatter formatter)
        {
            _formatter = formatter;
        }

        public bool IsEnabled { get; set; }

        public void AddTarget(LogLevel minLevel, LogLevel maxLevel, Target target)
        {
            lock (_lock)
            {
                TargetConfigs.Add(new TargetConfig(minLevel, maxLevel, target));
            }
        }

        internal bool IsLevelEnabled(LogLevel level)
        {
            if (!IsEnabled)
            {
                return false;
            }
            lock (_lock)
            {
                return TargetConfigs.Exists(c => c.Accepts(level));
            }
        }

        internal void Write(LogEntry entry)
        {
            if (!IsEnabled)
            {
                return;
            }
            lock (_lock)
            {
                foreach (var config in TargetConfigs)
                {
                    if (config.Accepts(entry.Level))
                    {
                        config.Target.Write(entry, _formatter);
                    }
                }
            }
        }

        internal void Flush()
        {
            lock (_lock)
            {
                foreach (var config in TargetConfigs)
                {
                    config.Target.Flush();
                }
            }
        }
    }
}
