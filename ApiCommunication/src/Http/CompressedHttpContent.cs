/*
 * HttpContent that decompresses a response body while it is read. The base class wraps the source
 * stream in an InflateStream set up with the subclass's WindowBits (ZLib for deflate, GZip for
 * gzip) and copies the original headers. The length is reported as unknown, and disposing the
 * content disposes the inflating stream.
 */
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Evtero.Zlib;

namespace ApiCommunication.Http
{
	public class DeflateHttpContent : CompressedHttpContent
    {
        // http://tools.ietf.org/html/rfc1950

        public DeflateHttpContent(Stream stream, HttpContentHeaders headers)
            : base(stream, headers, WindowBits.ZLib)
        {
        }
    }

    public class GZipHttpContent : CompressedHttpContent
    {
        public GZipHttpContent(Stream stream, HttpContentHeaders headers)
            : base(stream, headers, WindowBits.GZip)
        {
        }
    }

    public class CompressedHttpContent : HttpContent
    {
        readonly Stream _decompressStream;

        protected CompressedHttpContent(Stream stream, WindowBits windowBits)
        {
            _decompressStream = new InflateStream(stream, windowBits);
        }

        protected CompressedHttpContent(Stream stream, HttpContentHeaders headers, WindowBits windowBits)
            : this(stream, windowBits)
        {
            foreach (var header in headers)
            {
                // TryAddWithoutValidation copies the values as they are, without parsing them
                // again.
                Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
        }

        protected override Task SerializeToStreamAsync(Stream stream, TransportContext context)
        {
            return _decompressStream.CopyToAsync(stream);
        }

        /// <summary>
        /// Returning false means the decompressed size is unknown up front, so readers consume the
        /// stream to its end.
        /// </summary>
        protected override bool TryComputeLength(out long length)
        {
            length = 0;
            return false;
        }

        protected override void Dispose(bool disposing)
        {
            _decompressStream.Dispose();
            base.Dispose(disposing);
        }
    }
}
