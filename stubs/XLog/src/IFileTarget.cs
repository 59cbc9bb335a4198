// A stand-in for the XLog library (no registry serves it): a target that keeps its lines in files.
using System.Collections.Generic;

namespace XLog
{
    public interface IFileTarget
    {
        /// <summary>
        /// Returns the content of up to count most recent log files, newest first.
        /// </summary>
        IEnumerable<byte[]> CollectLastLogs(int count);
    }
}
