/*
 * Gives zip directory readers what they share: finding the end-of-central-directory record and
 * reading little-endian integers from a byte buffer. Subclasses parse the entries and find where
 * each entry's data starts. Each read seeks the input first, so the stream must be seekable.
 */
using System.Collections.Generic;
using System.IO;

namespace Evtero.Zip
{
    /// <summary>
    /// Reads the directory of a zip held in a seekable stream, and finds where each entry's data
    /// starts.
    /// </summary>
    public abstract class AbstractZipReader
    {
        protected const int LocalHeaderSignature = 0x04034B50;
        protected const int CentralHeaderSignature = 0x02014B50;
        protected const int LocalHeaderSize = 30;

        protected readonly Stream Input;

        protected AbstractZipReader(Stream input)
        {
            Input = input;
        }

        public abstract IList<ZipArchiveEntry> ReadEntries();

        public abstract long GetDataOffset(ZipArchiveEntry entry);

        /// <summary>
        /// The record is searched backwards from the end, since a comment of up to 64 KB may
        /// follow it.
        /// </summary>
        internal EndOfCentralDir ReadEndOfCentralDir()
        {
            long length = Input.Length;
            // The tail covers the fixed record plus the longest possible comment. A file shorter
            // than that is read whole; a 100-byte file gives a span of 100.
            int span = (int)System.Math.Min(length, EndOfCentralDir.BaseSize + 0xFFFF);
            byte[] tail = new byte[span];
            Input.Seek(length - span, SeekOrigin.Begin);
            ReadFully(tail, span);
            // Scanning backwards from the last place the record could start finds the match
            // nearest the end first. If the span is smaller than BaseSize, the loop never runs and
            // the method throws.
            for (int i = span - EndOfCentralDir.BaseSize; i >= 0; i--)
            {
                if (ToInt32(tail, i) == EndOfCentralDir.Signature)
                {
                    EndOfCentralDir dir = new EndOfCentralDir();
                    dir.NumOfThisDisc = ToUInt16(tail, i + 4);
                    dir.StartCentralDirDisc = ToUInt16(tail, i + 6);
                    dir.EntriesOnThisDisc = ToUInt16(tail, i + 8);
                    dir.EntriesInCentralDir = ToUInt16(tail, i + 10);
                    dir.SizeOfCentralDir = ToInt32(tail, i + 12);
                    dir.OffsetOfCentralDir = ToInt32(tail, i + 16);
                    dir.CommentLength = ToUInt16(tail, i + 20);
                    // The record's absolute position in the file.
                    dir.OffsetOfFile = length - span + i;
                    // The comment is cut to the bytes actually read, so a stored length that runs
                    // past the end of the file cannot overrun the buffer.
                    int commentLength = System.Math.Min(dir.CommentLength, span - i - EndOfCentralDir.BaseSize);
                    dir.Comment = System.Text.Encoding.UTF8.GetString(tail, i + EndOfCentralDir.BaseSize, commentLength);
                    return dir;
                }
            }
            throw new InvalidDataException("End of central directory not found");
        }

        /// <summary>
        /// Loops because Read may return fewer bytes than asked for. A return of zero before count
        /// bytes have arrived means the stream ended early.
        /// </summary>
        protected void ReadFully(byte[] buffer, int count)
        {
            int read = 0;
            while (read < count)
            {
                int n = Input.Read(buffer, read, count - read);
                if (n <= 0)
                {
                    throw new EndOfStreamException();
                }
                read += n;
            }
        }

        /// <summary>
        /// Little-endian: the byte at i is the low byte, so 0x34 followed by 0x12 gives 0x1234.
        /// </summary>
        protected static int ToUInt16(byte[] b, int i)
        {
            return b[i] | (b[i + 1] << 8);
        }

        /// <summary>
        /// The top byte lands in the sign bit, so values of 2^31 and above come out negative;
        /// callers cast to uint to get the unsigned value back.
        /// </summary>
        protected static int ToInt32(byte[] b, int i)
        {
            return b[i] | (b[i + 1] << 8) | (b[i + 2] << 16) | (b[i + 3] << 24);
        }
    }
}
