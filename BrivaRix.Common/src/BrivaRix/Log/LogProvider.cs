/*
 * Collects recent log contents from every file target of the default XLog configuration, as raw
 * bytes or decoded as UTF-8 strings.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Core.Log;
using XLog;

namespace BrivaRix.Log
{
    public static class LogProvider
    {
        public static IEnumerable<string> GetLogsString(int count)
        {
            return GetLogsByte().Select(log => Encoding.UTF8.GetString(log, 0, log.Length));
        }

        /// <summary>
        /// Flattens each target's last logs into one list, target by target in configuration order.
        /// </summary>
        public static List<byte[]> GetLogsByte(int count = 1)
        {
            return LogManager.Default.Config
                             .GetFileTargets()
                             .SelectMany(t => t.CollectLastLogs(count))
                             .ToList();
        }
    }
}
