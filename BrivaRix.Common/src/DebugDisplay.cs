using System;
using Evtero;
using XLog;

namespace BrivaRix.Common
{
    /// <summary>
    /// Counts frames and, in a developer build, logs the frame rate every few seconds. A release
    /// build shows nothing.
    /// </summary>
    public class DebugDisplay : IDebugDisplay
    {
        private static readonly Logger Log = LogManager.Default.GetLogger(typeof(DebugDisplay).Name);

        private static readonly TimeSpan ReportInterval = TimeSpan.FromSeconds(5);

        private int _frames;
        private TimeSpan _elapsed;

        public void Update(GameTime time)
        {
            _frames++;
            _elapsed += time.ElapsedTime;
            if (_elapsed < ReportInterval)
            {
                return;
            }

            var framesPerSecond = _frames / _elapsed.TotalSeconds;
            _frames = 0;
            _elapsed = TimeSpan.Zero;
            if (DeveloperTools.Dev.Instance.IsDevMode)
            {
                Log.Debug(string.Format("{0:0.0} frames per second", framesPerSecond));
            }
        }
    }
}
