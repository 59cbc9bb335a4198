/*
 * A crash report's data, which CrashCollector fills and stores as JSON text and GetCrash reads
 * back.
 */
namespace Core.Crashes
{
    /// <summary>
    /// One stored crash report.
    /// </summary>
    public class Crash
    {
        public string PlatformInfo { get; set; }

        public string StackTrace { get; set; }

        public string Description { get; set; }

        public string UserId { get; set; }

        public string Contact { get; set; }
    }
}
