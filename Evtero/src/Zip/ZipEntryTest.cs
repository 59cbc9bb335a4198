namespace Evtero.Zip
{
    /// <summary>
    /// Takes the entries that can be read: not encrypted, stored or deflated.
    /// </summary>
    public class ZipEntryTest : IZipEntryTest
    {
        public bool Test(ZipArchiveEntry entry)
        {
            // Bit 0 of the general purpose flags marks an encrypted entry.
            return (entry.Flags & 1) == 0
                && (entry.Method == CompressionMethod.Store || entry.Method == CompressionMethod.Deflate);
        }
    }
}
