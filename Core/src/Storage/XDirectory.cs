/*
 * Maps a directory path onto System.IO and hands out XFile objects for names under it.
 */
using System.IO;
using System.Linq;

namespace Core.Storage
{
    public class XDirectory : IDirectory
    {
        public XDirectory(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }

        public void Create()
        {
            Directory.CreateDirectory(Path);
        }

        public IFile File(string name)
        {
            // The returned file need not exist yet.
            return new XFile(System.IO.Path.Combine(Path, name));
        }

        public IFile[] GetFiles(string pattern)
        {
            if (!Directory.Exists(Path))
            {
                // A missing directory lists as empty instead of making Directory.GetFiles throw.
                return new IFile[0];
            }
            return Directory.GetFiles(Path, pattern ?? "*").Select(f => (IFile)new XFile(f)).ToArray();
        }
    }
}
