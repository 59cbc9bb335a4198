/*
 * Serves files from a local directory: names passed to StreamExists and OpenStream are combined
 * with RootDirectory and made absolute, or used unchanged when RootDirectory is null. OpenStream
 * returns null for a null name or a missing file, and it throws once Dispose has set the disposed
 * flag; only this method checks that flag. CreateSubStorage and GetEntries build on the same root,
 * and GetEntries lists the root's immediate children.
 */
using System;
using System.IO;

namespace Evtero.Storage
{
	public class FileStorage : IFileStorage, IStorage, IDisposable
	{
		private bool _isDisposed;

		public string RootDirectory { get; set; }

		public FileStorage(string rootDir)
		{
			RootDirectory = rootDir;
		}

		public string GetDirectoryName(string path)
		{
			return Path.GetDirectoryName(path);
		}

		public string GetAssetName(string path)
		{
			return Path.GetFileName(path);
		}

		public string CombinePath(string path1, string path2)
		{
			return Path.Combine(path1, path2);
		}

		public bool StreamExists(string name)
		{
			return File.Exists((RootDirectory == null) ? name : Path.GetFullPath(Path.Combine(RootDirectory, name)));
		}

		public Stream OpenStream(string name)
		{
			if (_isDisposed)
			{
				throw new ObjectDisposedException(ToString());
			}
			Stream result = null;
			if (name != null)
			{
				string path = (RootDirectory == null) ? name : Path.GetFullPath(Path.Combine(RootDirectory, name));
				if (File.Exists(path))
				{
					result = File.OpenRead(path);
				}
			}
			return result;
		}

		public IFileStorage CreateSubStorage(string directory)
		{
			// The child root is joined to this root without being resolved, so relative segments
			// stay in place until a lookup calls GetFullPath.
			return new FileStorage(Path.Combine(RootDirectory, directory));
		}

		public void Dispose()
		{
			_isDisposed = true;
		}

		public override string ToString()
		{
			return string.Format("FileStorage(RootDirectory: {0})", RootDirectory);
		}

		public StorageEntry[] GetEntries()
		{
			// Only the root's direct children are listed, each with its absolute FullName rather
			// than a name relative to the root.
			FileSystemInfo[] fileSystemInfos = new DirectoryInfo(RootDirectory).GetFileSystemInfos();
			StorageEntry[] array = new StorageEntry[fileSystemInfos.Length];
			for (int i = 0; i < fileSystemInfos.Length; i++)
			{
				StorageEntry.EntryType type = (fileSystemInfos[i] is DirectoryInfo) ? StorageEntry.EntryType.Directory : StorageEntry.EntryType.File;
				array[i] = new StorageEntry(type, fileSystemInfos[i].FullName);
			}
			return array;
		}
	}
}
