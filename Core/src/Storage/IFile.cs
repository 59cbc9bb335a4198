/*
 * A file by path, opened for reading or writing through XFileMode.
 */
using System.IO;

namespace Core.Storage
{
    public interface IFile
    {
        string Path { get; }

        bool Exists { get; }

        Stream Open(XFileMode mode);

        void Delete();
    }
}
