using System.IO;

namespace Slots.Common.Machines
{
    /// <summary>
    /// The device's storage for downloaded content (machines' packages), by path relative to its root.
    /// </summary>
    public interface IStorage
    {
        Stream OpenFile(string path);

        Stream OpenRead(string path);

        bool FileExists(string path);

        int GetFileSize(string path);

        void DeleteFile(string path);

        void CopyFile(string srcFile, string dstFile);

        void RenameFile(string srcFile, string dstFile);

        /// <summary>
        /// Marks a stored file as the platform needs (e.g. not backed up).
        /// </summary>
        void ApplyPlatformAttributes(string path);
    }
}
