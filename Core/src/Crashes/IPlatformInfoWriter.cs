using System.IO;

namespace Core.Crashes
{
    /// <summary>
    /// Writes the app and device header of a crash report.
    /// </summary>
    public interface IPlatformInfoWriter
    {
        void Write(TextWriter w);
    }
}
