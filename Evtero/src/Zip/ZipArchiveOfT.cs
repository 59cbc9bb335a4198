/*
 * Opens a zip archive by asking the strategy for a directory reader and an entry test. Entries
 * that pass the test go into both a list and a name lookup. OpenStream copies one entry's
 * compressed bytes out of the shared input under a lock, then decodes them outside it. Dispose
 * takes the same lock to drop the input, after which OpenStream throws.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Evtero.Zip
{
    /// <summary>
    /// Read-only zip archive over a seekable stream; TStrategy picks the reader and decoders.
    /// Entries are opened as memory streams holding the decoded data, so several may be open at
    /// once and each can seek.
    /// </summary>
    public class ZipArchive<TStrategy> : IEnumerable<ZipArchiveEntry>, IDisposable
        where TStrategy : IZipStrategy, new()
    {
        private readonly TStrategy _strategy = new TStrategy();

        private readonly bool _leaveOpen;

        private readonly AbstractZipReader _reader;

        private readonly List<ZipArchiveEntry> _entries = new List<ZipArchiveEntry>();

        private readonly Dictionary<string, ZipArchiveEntry> _entriesByName;

        private Stream _input;

        public ZipArchive(Stream input, bool caseSensitive = true, bool leaveOpen = false)
        {
            _input = input;
            _leaveOpen = leaveOpen;
            // The lookup follows caseSensitive; with the ignore-case comparer, "A.txt" and "a.txt"
            // share one key.
            _entriesByName = new Dictionary<string, ZipArchiveEntry>(caseSensitive ? StringComparer.Ordinal : StringComparer.OrdinalIgnoreCase);
            _reader = _strategy.GetZipReader(input);
            IZipEntryTest test = _strategy.GetEntryTest();
            foreach (ZipArchiveEntry entry in _reader.ReadEntries())
            {
                if (test.Test(entry))
                {
                    _entries.Add(entry);
                    // A repeated name overwrites the lookup with the later entry while the list
                    // keeps both, so Count and enumeration can show more entries than names can
                    // reach.
                    _entriesByName[entry.Name] = entry;
                }
            }
        }

        public int Count
        {
            get { return _entries.Count; }
        }

        public bool ContainsEntry(string name)
        {
            return name != null && _entriesByName.ContainsKey(name);
        }

        /// <summary>
        /// Returns null for a name the archive does not hold. The caller owns the stream.
        /// </summary>
        public Stream OpenStream(string name)
        {
            ZipArchiveEntry entry;
            // A directory entry has no data to open, so it gives null just as an unknown name
            // does.
            if (name == null || !_entriesByName.TryGetValue(name, out entry) || entry.IsDirectory)
            {
                return null;
            }
            byte[] compressed = new byte[entry.CompressedSize];
            // The input's position is shared by every caller, and GetDataOffset seeks it too. The
            // lock keeps one entry's seek and reads together.
            lock (_entries)
            {
                if (_input == null)
                {
                    throw new ObjectDisposedException(ToString());
                }
                _input.Seek(_reader.GetDataOffset(entry), SeekOrigin.Begin);
                int read = 0;
                while (read < compressed.Length)
                {
                    int n = _input.Read(compressed, read, compressed.Length - read);
                    if (n <= 0)
                    {
                        throw new EndOfStreamException(entry.Name);
                    }
                    read += n;
                }
            }
            // The capacity is only a hint taken from the directory; the stream grows if decoding
            // yields more.
            MemoryStream result = new MemoryStream((int)entry.UncompressedSize);
            // Decoding works on the copied bytes outside the lock, so other entries can be read
            // meanwhile. Disposing the decoded stream also disposes the memory stream it reads
            // from.
            using (Stream decoded = _strategy.GetDecodedStream(new MemoryStream(compressed), entry.Method))
            {
                decoded.CopyTo(result);
            }
            // Rewound so the caller reads the data from its start.
            result.Position = 0;
            return result;
        }

        public IEnumerator<ZipArchiveEntry> GetEnumerator()
        {
            return _entries.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
            lock (_entries)
            {
                // With leaveOpen, the caller keeps the input stream open; either way, the archive
                // stops using it.
                if (_input != null && !_leaveOpen)
                {
                    _input.Dispose();
                }
                _input = null;
            }
        }
    }
}
