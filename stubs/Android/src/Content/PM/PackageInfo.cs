// A plain stand-in of the Android API (no Android runs here): what the package manager knows of an installed app.
namespace Android.Content.PM
{
    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName;
        public string VersionName;
        public int VersionCode;
        public Signature[] Signatures;
    }
}
