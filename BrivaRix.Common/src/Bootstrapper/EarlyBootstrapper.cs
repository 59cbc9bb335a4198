/*
 * Sets up logging before the rest of startup and supplies the app's directories, each derived from
 * GetGameDir, which defaults to the working directory. Subclasses provide the platform log
 * targets. Initialize passes them the shared line formatter and the log directory, registers each
 * one for levels Info through Fatal and then initializes the log manager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Slots.Common.DeviceInfo;
using XLog;
using XLog.Formatters;
using XLog.Targets;

namespace BrivaRix.Common.Bootstrapper
{
    public abstract class EarlyBootstrapper
    {
        public IDeviceInfo DeviceInfo { get; private set; }

        protected EarlyBootstrapper(IDeviceInfo deviceInfo)
        {
            DeviceInfo = deviceInfo;
        }

        public virtual void Initialize()
        {
            InitLog(GetPlatformLogTargets);
        }
        
        public virtual string GetGameDir()
        {
            return ".";
        }
        
        /// <summary>
        /// Overriding GetGameDir also moves the cache, crash, log and storage paths, unless each of
        /// them is overridden itself.
        /// </summary>
        public virtual string GetCacheDir()
        {
            return GetGameDir();
        }

        public virtual string GetCrashesDir()
        {
            return Path.Combine(GetGameDir(), "CrashReports");
        }
        
        public virtual string GetLogDir()
        {
            return Path.Combine(GetGameDir(), "Logs");
        }
        
        public virtual string GetKeyValueStoragePath()
        {
            return Path.Combine(GetGameDir(), "BrivaRix/Backup");
        }

        private void InitLog(Func<IFormatter, string, IEnumerable<Target>> getLogTargets)
        {
            var formatter = new LineFormatter();
            var config = new XLog.LogConfig(formatter)
            {
                IsEnabled = true
            };
            
            foreach (var target in getLogTargets(formatter, GetLogDir()))
            {
                config.AddTarget(LogLevel.Info, LogLevel.Fatal, target);
            }

            LogManager.Init(config);
        }
        
        protected abstract IEnumerable<Target> GetPlatformLogTargets(IFormatter formatter, string pathLog);
    }
}
