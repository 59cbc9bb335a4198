// A plain stand-in of the Android API (no Android runs here): logcat, written to standard error.
namespace Android.Util
{
    public static class Log
    {
        public static int Debug(string tag, string msg)
        {
            System.Console.Error.WriteLine("D/" + tag + ": " + msg);
            return 0;
        }
    }
}
