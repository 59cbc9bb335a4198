/*
 * Wraps one path with System.IO.File calls for existence, opening and deleting.
 */
using System.IO;

namespace Core.Storage
{
    public class XFile : IFile
    {
        public XFile(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }

        public bool Exists
        {
            get { return File.Exists(Path); }
        }

        /// <summary>
        /// Writing replaces what the file held.
        /// </summary>
        public Stream Open(XFileMode mode)
        {
            // Any mode other than ReadOnly creates the file, or truncates an existing one to
            // empty, before writing.
            return mode == XFileMode.ReadOnly ? File.OpenRead(Path) : File.Create(Path);
        }

        public void Delete()
        {
            File.Delete(Path);
        }
    }
}
