using System;
using System.IO;

namespace BrivaRix.Common.Managers
{
    /// <summary>
    /// Free space on the storage that holds the app's files (its home folder).
    /// </summary>
    public class DeviceSpaceChecker
    {
        private static readonly XLog.Logger Log = XLog.LogManager.Default.GetLogger(typeof(DeviceSpaceChecker).Name);

        /// <summary>
        /// DeviceSpaceController shows its not-enough-space popup when this is raised.
        /// </summary>
        public event Action GotNotEnoughSpaceMessage = () => { };

        public bool HasEnoughSpace(long bytes)
        {
            // The host sets HOME to the app's files; without it the working folder is measured.
            var home = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            var available = new DriveInfo(Path.GetFullPath(home.Length > 0 ? home : ".")).AvailableFreeSpace;
            if (available < bytes)
            {
                Log.Warn(string.Format("Free space {0} bytes, {1} needed", available, bytes));
                return false;
            }
            return true;
        }
    }
}
