using System.IO;
using System.IO.Compression;

namespace Evtero.Zip
{
    /// <summary>
    /// Reads the central directory without checking each local header against it, and inflates
    /// with the framework's deflate decoder.
    /// </summary>
    public class FastZipStrategy : IZipStrategy
    {
        public AbstractZipReader GetZipReader(Stream input)
        {
            return new PedanticZipReader(input, false);
        }

        public Stream GetDecodedStream(Stream input, CompressionMethod method)
        {
            switch (method)
            {
                case CompressionMethod.Store:
                    return input;
                case CompressionMethod.Deflate:
                    return new DeflateStream(input, CompressionMode.Decompress);
                default:
                    throw new InvalidDataException("Unsupported compression method");
            }
        }

        public IZipEntryTest GetEntryTest()
        {
            return new ZipEntryTest();
        }
    }
}
