/*
 * Turns the central directory into entries, and finds each entry's data start from its local
 * header. ReadEntries finds the directory through the end record, reads it in one block and walks
 * its variable-length headers in order. GetDataOffset seeks to an entry's local header and, when
 * the reader was built to check, reads its signature and name as well.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Evtero.Zip
{
    /// <summary>
    /// Reads the central directory entry by entry. With checkLocalHeaders each entry's local
    /// header must carry the signature and the same name before its data is used.
    /// </summary>
    public class PedanticZipReader : AbstractZipReader
    {
        private const int CentralHeaderSize = 46;

        private readonly bool _checkLocalHeaders;

        public PedanticZipReader(Stream input, bool checkLocalHeaders)
            : base(input)
        {
            _checkLocalHeaders = checkLocalHeaders;
        }

        public override IList<ZipArchiveEntry> ReadEntries()
        {
            EndOfCentralDir dir = ReadEndOfCentralDir();
            // The whole directory is read into memory once, and every header is parsed from this
            // buffer.
            byte[] data = new byte[dir.SizeOfCentralDir];
            Input.Seek(dir.OffsetOfCentralDir, SeekOrigin.Begin);
            ReadFully(data, data.Length);

            List<ZipArchiveEntry> entries = new List<ZipArchiveEntry>(dir.EntriesInCentralDir);
            int pos = 0;
            for (int i = 0; i < dir.EntriesInCentralDir; i++)
            {
                // Each header must fit its fixed part in the buffer and start with the signature
                // before its fields are read. A directory holding fewer headers than the end
                // record counts stops here with an error.
                if (pos + CentralHeaderSize > data.Length || ToInt32(data, pos) != CentralHeaderSignature)
                {
                    throw new InvalidDataException("Bad central directory header");
                }
                int flags = ToUInt16(data, pos + 8);
                int nameLength = ToUInt16(data, pos + 28);
                int extraLength = ToUInt16(data, pos + 30);
                int commentLength = ToUInt16(data, pos + 32);
                // Bit 11 marks a UTF-8 name; other names are read as the single-byte code page.
                Encoding encoding = (flags & 0x800) != 0 ? Encoding.UTF8 : Encoding.Latin1;
                // Sizes and offset are read as signed values and cast to uint, so values above
                // 2^31 keep their unsigned meaning when stored in the long properties.
                entries.Add(new ZipArchiveEntry
                {
                    Flags = flags,
                    Method = (CompressionMethod)ToUInt16(data, pos + 10),
                    CompressedSize = (uint)ToInt32(data, pos + 20),
                    UncompressedSize = (uint)ToInt32(data, pos + 24),
                    LocalHeaderOffset = (uint)ToInt32(data, pos + 42),
                    Name = encoding.GetString(data, pos + CentralHeaderSize, nameLength)
                });
                // The next header starts after the fixed part and its three variable fields. A
                // 10-byte name with no extra field or comment moves pos by 56.
                pos += CentralHeaderSize + nameLength + extraLength + commentLength;
            }
            return entries;
        }

        public override long GetDataOffset(ZipArchiveEntry entry)
        {
            // The local header's own name and extra lengths decide where the data starts, because
            // they can differ from the central directory's.
            byte[] header = new byte[LocalHeaderSize];
            Input.Seek(entry.LocalHeaderOffset, SeekOrigin.Begin);
            ReadFully(header, LocalHeaderSize);
            int nameLength = ToUInt16(header, 26);
            int extraLength = ToUInt16(header, 28);
            if (_checkLocalHeaders)
            {
                if (ToInt32(header, 0) != LocalHeaderSignature)
                {
                    throw new InvalidDataException("Bad local header: " + entry.Name);
                }
                // The name follows the fixed header directly, so this read continues where the
                // header read stopped.
                byte[] name = new byte[nameLength];
                ReadFully(name, nameLength);
                Encoding encoding = (entry.Flags & 0x800) != 0 ? Encoding.UTF8 : Encoding.Latin1;
                if (encoding.GetString(name) != entry.Name)
                {
                    throw new InvalidDataException("Local header does not match the directory: " + entry.Name);
                }
            }
            // For example, offset 100 with a 10-byte name and no extra field gives 140.
            return entry.LocalHeaderOffset + LocalHeaderSize + nameLength + extraLength;
        }
    }
}
