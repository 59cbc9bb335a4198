namespace Evtero.Zip
{
    /// <summary>
    /// One entry of the central directory. A name ending with '/' is a directory.
    /// </summary>
    public class ZipArchiveEntry
    {
        public string Name { get; internal set; }

        public CompressionMethod Method { get; internal set; }

        public int Flags { get; internal set; }

        public long CompressedSize { get; internal set; }

        public long UncompressedSize { get; internal set; }

        public long LocalHeaderOffset { get; internal set; }

        public bool IsDirectory
        {
            get { return Name.EndsWith("/"); }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
