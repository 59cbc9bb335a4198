// A stand-in for the XLog library (no registry serves it): writes each line to one file, in the caller's thread.
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace XLog.NET.Targets
{
    public class SyncFileTarget : Target, IFileTarget
    {
        private readonly string _path;
        private readonly bool _autoFlush;
        private readonly StreamWriter _writer;
        private readonly object _lock = new object();

        public SyncFileTarget(IFormatter formatter, string path, bool autoFlush) : base(formatter)
        {
            _path = path;
            _autoFlush = autoFlush;
            var dir = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(dir);
            var stream = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
            _writer = new StreamWriter(stream, new UTF8Encoding(false));
        }

        protected override void Write(string line)
        {
            lock (_lock)
            {
                _writer.WriteLine(line);
                if (_autoFlush)
                {
                    _writer.Flush();
                }
            }
        }

        public override void Flush()
        {
            lock (_lock)
            {
                _writer.Flush();
            }
        }

        /// <summary>
        /// The target keeps a single file, so at most one log comes back.
        /// </summary>
        public IEnumerable<byte[]> CollectLastLogs(int count)
        {
            if (count < 1)
            {
                return new byte[0][];
            }
            Flush();
            using (var stream = new FileStream(_path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                return new[] { copy.ToArray() };
            }
        }
    }
}
