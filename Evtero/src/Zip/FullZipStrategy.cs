/*
 * Provides a strategy that reads archives with a PedanticZipReader, turns entry data into a
 * readable stream according to its compression method, and tests entries with a ZipEntryTest.
 */
using Evtero.Zlib;
using System.IO;

namespace Evtero.Zip {
    public class FullZipStrategy : IZipStrategy {
        #region IZipStrategy Members

        public AbstractZipReader GetZipReader(Stream input) {
            return new PedanticZipReader(input, true);
        }

        public Stream GetDecodedStream(Stream input, CompressionMethod method) {
            Stream result = null;
            switch (method) {
                case CompressionMethod.Store:
                    // Stored data needs no decoding, so the input stream itself is returned, and
                    // closing the result closes the input.
                    result = input;
                    break;
                case CompressionMethod.Deflate:
                    result = new InflateStream(input, WindowBits.Deflate);
                    break;
                // Any other method value raises InvalidDataException, so callers never receive
                // null.
                default:
                    throw new InvalidDataException("Unsupported compression method");
            }

            return result;
        }

        public IZipEntryTest GetEntryTest() {
            return new ZipEntryTest();
        }

        #endregion
    }
}
