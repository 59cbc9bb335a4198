using System.IO;

namespace Evtero.Zip
{
    /// <summary>
    /// Chooses how an archive is read: its directory reader, its decoders and its entry test.
    /// </summary>
    public interface IZipStrategy
    {
        AbstractZipReader GetZipReader(Stream input);

        Stream GetDecodedStream(Stream input, CompressionMethod method);

        IZipEntryTest GetEntryTest();
    }
}
