// A plain stand-in of the AppsFlyer SDK (no registry serves it): keeps its settings; there is no
// AppsFlyer server here, so a tracking request is only logged.
using Android.Content;
using Android.Util;

namespace Com.Appsflyer
{
    public class AppsFlyerLib : Java.Lang.Object
    {
        private static string _key;
        private static bool _collectImei;
        private static bool _collectAndroidId;

        public static string AppUserId { get; set; }

        public static void SetAppsFlyerKey(string key)
        {
            _key = key;
        }

        public static void SetCollectIMEI(bool collect)
        {
            _collectImei = collect;
        }

        public static void SetCollectAndroidID(bool collect)
        {
            _collectAndroidId = collect;
        }

        public static void SendTracking(Context context)
        {
            Log.Debug("AppsFlyer", "Tracking " + context.PackageName + " key=" + _key + " user=" + AppUserId
                + " imei=" + _collectImei + " androidId=" + _collectAndroidId);
        }
    }
}
