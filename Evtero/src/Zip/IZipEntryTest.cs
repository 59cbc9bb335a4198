namespace Evtero.Zip
{
    /// <summary>
    /// Decides whether an entry of the central directory is taken into the archive.
    /// </summary>
    public interface IZipEntryTest
    {
        bool Test(ZipArchiveEntry entry);
    }
}
