// A plain stand-in of the Android API (no Android runs here): knows the one app installed here.
using System.Collections.Generic;

namespace Android.Content.PM
{
    public class PackageManager : Java.Lang.Object
    {
        private readonly PackageInfo _installed;

        public PackageManager(PackageInfo installed)
        {
            _installed = installed;
        }

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            if (packageName != _installed.PackageName)
            {
                throw new NameNotFoundException(packageName);
            }
            return _installed;
        }

        public IList<PackageInfo> GetInstalledPackages(PackageInfoFlags flags)
        {
            return new List<PackageInfo> { _installed };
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
