using System;
using System.IO;

namespace Evtero.Storage
{
	/// <summary>
	/// One folder of a zip file seen as a storage: names are resolved under the root path. The
	/// storage holds a reference on the zip file and releases it when disposed.
	/// </summary>
	public class ZipFileStorage : IStorage, IDisposable
	{
		private ZipFile _zipFile;

		private readonly string _rootPath;

		public ZipFileStorage(ZipFile zipFile, string rootPath = "")
		{
			_zipFile = zipFile;
			_rootPath = rootPath ?? string.Empty;
			if (_zipFile != null)
			{
				_zipFile.AddReference();
			}
		}

		public Stream OpenStream(string name)
		{
			if (name == null || _zipFile == null)
			{
				return null;
			}
			return _zipFile.OpenStream(_rootPath + name);
		}

		public bool StreamExists(string name)
		{
			return name != null && _zipFile != null && _zipFile.ContaintsEntry(_rootPath + name);
		}

		public void Dispose()
		{
			if (_zipFile != null)
			{
				_zipFile.Release();
				_zipFile = null;
			}
		}

		public override string ToString()
		{
			return string.Format("ZipFileStorage({0}, RootPath: {1})", _zipFile, _rootPath);
		}
	}
}
