// A plain stand-in of the Android API (no Android runs here): the installed app's manifest entry.
namespace Android.Content.PM
{
    public class ApplicationInfo : Java.Lang.Object
    {
        public string PackageName;
    }
}
