/*
 * Wraps a ZipArchive opened from a storage stream or a raw stream, and exposes its entries and
 * per-entry streams. The factories return null when the storage, its stream or the given stream is
 * null. Holders share one instance through AddReference and Release. Dispose frees the archive and
 * clears the field, after which GetEntries returns an empty array.
 */
using Evtero.Zip;
using System;
using System.IO;

namespace Evtero.Storage
{
	public class ZipFile : IDisposable
	{
		private ZipArchive _zipArchive;

		private string _zipName;

		private int _references;

		public static ZipFile CreateZipFile(IStorage storage, string zipName, bool caseSensitive = false)
		{
			ZipFile result = null;
			if (storage != null)
			{
				Stream stream = storage.OpenStream(zipName);
				if (stream != null)
				{
					result = new ZipFile(new ZipArchive(stream, caseSensitive), zipName);
				}
			}
			return result;
		}

		public static ZipFile CreateZipFile(Stream stream, string zipName, bool caseSensitive = false)
		{
			ZipFile result = null;
			if (stream != null)
			{
				result = new ZipFile(new ZipArchive(stream, caseSensitive), zipName);
			}
			return result;
		}

		public ZipFile(ZipArchive zipArchive, string zipName)
		{
			_zipName = zipName;
			_zipArchive = zipArchive;
		}

		public StorageEntry[] GetEntries()
		{
			StorageEntry[] array;
			if (_zipArchive != null)
			{
				// The array is sized from Count before enumerating, so it relies on the
				// enumeration yielding exactly Count entries.
				array = new StorageEntry[_zipArchive.Count];
				int index = 0;
				foreach (ZipArchiveEntry item in _zipArchive)
				{
					StorageEntry.EntryType type = (!item.IsDirectory) ? StorageEntry.EntryType.File : StorageEntry.EntryType.Directory;
					// Entries carry the archive's own entry names, not paths joined with any
					// storage root.
					array[index++] = new StorageEntry(type, item.Name);
				}
			}
			else
			{
				array = new StorageEntry[0];
			}
			return array;
		}

		public Stream OpenStream(string name)
		{
			Stream result = null;
			if (name != null)
			{
				result = _zipArchive.OpenStream(name);
			}
			return result;
		}

		public bool ContaintsEntry(string name)
		{
			return _zipArchive.ContainsEntry(name);
		}

		/// <summary>
		/// Each holder of the zip takes a reference; the last Release disposes the archive.
		/// </summary>
		public void AddReference()
		{
			System.Threading.Interlocked.Increment(ref _references);
		}

		public void Release()
		{
			// Starting from 0, a Release with no earlier AddReference yields -1 and disposes at
			// once; with two references taken, only the second Release disposes.
			if (System.Threading.Interlocked.Decrement(ref _references) <= 0)
			{
				Dispose();
			}
		}

		public void Dispose()
		{
			if (_zipArchive != null)
			{
				_zipArchive.Dispose();
				_zipArchive = null;
			}
		}

		public override string ToString()
		{
			return string.Format("ZipFile: {0}", _zipName);
		}
	}
}
