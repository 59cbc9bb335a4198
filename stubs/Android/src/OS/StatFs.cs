// A plain stand-in of the Android API (no Android runs here): free space of the drive holding a path.
using System.IO;

namespace Android.OS
{
    public class StatFs : Java.Lang.Object
    {
        private const int Block = 4096;
        private readonly DriveInfo _drive;

        public StatFs(string path)
        {
            _drive = new DriveInfo(Path.GetFullPath(path));
        }

        public int BlockSize
        {
            get { return Block; }
        }

        public int AvailableBlocks
        {
            get { return (int)System.Math.Min(int.MaxValue, _drive.AvailableFreeSpace / Block); }
        }
    }
}
