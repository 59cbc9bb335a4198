// A plain stand-in of the Android API (no Android runs here): the data and external storage
// folders; both are the temporary folder's drive of this machine.
namespace Android.OS
{
    public static class Environment
    {
        public const string MediaMounted = "mounted";

        public static Java.IO.File DataDirectory
        {
            get { return new Java.IO.File(System.IO.Path.GetTempPath()); }
        }

        public static Java.IO.File ExternalStorageDirectory
        {
            get { return new Java.IO.File(System.IO.Path.GetTempPath()); }
        }

        public static string ExternalStorageState
        {
            get { return MediaMounted; }
        }
    }
}
