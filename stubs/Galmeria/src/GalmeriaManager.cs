// A plain stand-in of the Galmeria push and inbox SDK (no registry serves it; no Galmeria server here):
// the SDK's settings, kept in the app's "galmeria" shared preferences and in memory.
using System.Collections.Generic;
using Android.Content;

namespace Com.Galmeria
{
    public static class GalmeriaManager
    {
        private static readonly Dictionary<string, Java.Lang.Object> Configuration = new Dictionary<string, Java.Lang.Object>();

        internal static bool Debug { get; private set; }

        internal static bool Ready { get; private set; }

        /// <summary>
        /// The application id the Galmeria server gives at registration; 0 until then.
        /// </summary>
        public static Java.Lang.Long AppId_V3 { get; internal set; } = new Java.Lang.Long(0);

        public static bool IsSoundEnabled
        {
            get { return GetFlag("SOUND_ENABLED"); }
        }

        public static bool IsVibrateEnabled
        {
            get { return GetFlag("VIBRATE_ENABLED"); }
        }

        private static bool GetFlag(string key)
        {
            lock (Configuration)
            {
                Java.Lang.Object value;
                return !Configuration.TryGetValue(key, out value) || !(value is Java.Lang.Boolean) || ((Java.Lang.Boolean)value).Value;
            }
        }

        public static ISharedPreferences GetSharedPreferences(Context context)
        {
            return context.GetSharedPreferences("galmeria", FileCreationMode.Private);
        }

        public static void SetDebug(bool debug)
        {
            Debug = debug;
        }

        /// <summary>
        /// The GCM sender id the server configured for the app; null before registration.
        /// </summary>
        public static string GetSenderId(Context context)
        {
            return GetSharedPreferences(context).GetString("sender_id", null);
        }

        public static void SetReady(Java.Lang.Boolean ready)
        {
            Ready = ready != null && ready.Value;
        }

        public static void SetConfiguration(string key, Java.Lang.Object value)
        {
            lock (Configuration)
            {
                Configuration[key] = value;
            }
        }
    }
}
