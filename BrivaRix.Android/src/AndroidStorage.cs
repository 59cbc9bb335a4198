/*
 * File storage rooted at ConstantsAndOverrides.ExternalContentFolder, or at the Personal folder
 * when that is null. Every path argument is combined with this root. Exceptions from the file
 * calls are caught: the open methods return null, GetFileSize returns 0, and delete, copy and
 * rename do nothing.
 */
using System.IO;
using Slots.Common.Machines;
using Exception = System.Exception;

namespace BrivaRix.Android
{
	public class AndroidStorage : IStorage
	{
        /// <summary>
        /// Read once per instance, so changing the external folder setting later does not move an
        /// existing storage.
        /// </summary>
        private readonly string _rootPath = Slots.Common.Config.ConstantsAndOverrides.ExternalContentFolder ??
                                            System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

        public Stream OpenFile(string path)
		{
            EnsureDirectoryExists();
		    string full = Path.Combine(_rootPath, path);
		    try
		    {
		        // OpenOrCreate creates a missing file as empty instead of failing; the caller owns
		        // the returned stream and must dispose it.
		        return File.Open(full, FileMode.OpenOrCreate, FileAccess.ReadWrite);
		    }
		    catch
		    {
                return null;
            }
		}

	    public Stream OpenRead(string path)
	    {
	        string full = Path.Combine(_rootPath, path);
	        try
	        {
	            // Unlike OpenFile, this creates neither the root nor a missing file, so a missing
	            // file gives null.
	            return File.OpenRead(full);
	        }
	        catch
	        {
	            return null;
	        }
	    }

		public bool FileExists(string path)
		{
            EnsureDirectoryExists();
			return File.Exists( Path.Combine(_rootPath, path) );
		}

		public int GetFileSize(string path)
		{
			EnsureDirectoryExists();

			string full = Path.Combine(_rootPath, path);

			try
			{
				if( !File.Exists(full) )
				{
					return 0;
				}

				// A file that disappears between the check and this read is caught below and
				// reported as size 0.
				return (int) (new FileInfo(full)).Length;
			}
			catch
			{
				return 0;
			}
		}

		public void DeleteFile(string path)
		{
            EnsureDirectoryExists();
			string full = Path.Combine(_rootPath, path);
			try
			{
				File.Delete(full);
			}
			catch
			{
			}
		}

	    private void EnsureDirectoryExists()
	    {
            if (!Directory.Exists(_rootPath))
            {
                try
                {
                    Directory.CreateDirectory(_rootPath);
                }
                catch
                {
                }
            }
	    }

	    public void CopyFile(string srcFile, string dstFile)
		{
			string srcFull = Path.Combine(_rootPath, srcFile);
			string dstFull = Path.Combine(_rootPath, dstFile);

			try
			{
				// File.Copy does not overwrite, so when dstFile already exists it throws and the
				// copy is skipped.
				File.Copy(srcFull, dstFull);
			}
			catch
			{
			}
		}

		public void RenameFile(string srcFile, string dstFile)
		{
			string srcFull = Path.Combine(_rootPath, srcFile);
			string dstFull = Path.Combine(_rootPath, dstFile);

			try
			{
				File.Move(srcFull, dstFull);
			}
			catch
			{
			}
		}

        public void ApplyPlatformAttributes(string path)  {}
	}
}
