// A plain stand-in of the Galmeria push and inbox SDK (no registry serves it; no Galmeria server here):
// its logging, to logcat (standard error here); debug lines only with SetDebug(true).
using System;

namespace Com.Galmeria.Utils
{
    public static class Utils
    {
        private const string Tag = "Galmeria";

        public static void Log(string message)
        {
            Android.Util.Log.Debug(Tag, message);
        }

        public static void Debug(string message)
        {
            if (GalmeriaManager.Debug)
            {
                Log(message);
            }
        }

        public static void DebugException(Exception exception)
        {
            Debug(exception.ToString());
        }
    }
}
