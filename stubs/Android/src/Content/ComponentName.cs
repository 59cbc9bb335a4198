// A plain stand-in of the Android API (no Android runs here): a component (activity, service...) of a package.
namespace Android.Content
{
    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(string packageName, string className)
        {
            PackageName = packageName;
            ClassName = className;
        }

        public string PackageName { get; private set; }

        public string ClassName { get; private set; }
    }
}
