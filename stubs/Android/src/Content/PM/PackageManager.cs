// A plain stand-in of the Android API (no Android runs here): knows the app installed here, the Google
// services framework that every device of the app's Google build holds, and the other apps the host (or
// a test) installs on this device.
using System.Collections.Generic;

namespace Android.Content.PM
{
    public class PackageManager : Java.Lang.Object
    {
        private const string GoogleServicesFramework = "com.google.android.gsf";

        private readonly List<PackageInfo> _installed = new List<PackageInfo>();

        public PackageManager(PackageInfo installed)
        {
            _installed.Add(installed);
            _installed.Add(new PackageInfo { PackageName = GoogleServicesFramework });
        }

        public void Install(PackageInfo other)
        {
            lock (_installed)
            {
                _installed.Add(other);
            }
        }

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            lock (_installed)
            {
                var info = _installed.Find(p => p.PackageName == packageName);
                if (info == null)
                {
                    throw new NameNotFoundException(packageName);
                }
                return info;
            }
        }

        public IList<PackageInfo> GetInstalledPackages(PackageInfoFlags flags)
        {
            lock (_installed)
            {
                return new List<PackageInfo>(_installed);
            }
        }

        /// <summary>
        /// Null: the app was not installed by a store (side-loaded), as with adb install.
        /// </summary>
        public string GetInstallerPackageName(string packageName)
        {
            GetPackageInfo(packageName, 0);
            return null;
        }

        public class NameNotFoundException : Java.Lang.Exception
        {
            public NameNotFoundException(string name) : base(name)
            {
            }
        }
    }
}
