using System.IO;

namespace Core.Crashes
{
    /// <summary>
    /// Where crash reports are kept until sent.
    /// </summary>
    public interface IPlatformStorage
    {
        Stream OpenRead(string fileName);

        bool Exists(string fileName);

        Stream OpenWrite(string fileName);

        string[] GetFileNames(string fileNamePattern = null);

        bool Delete(string fileName);
    }
}
