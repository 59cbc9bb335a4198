// A plain stand-in of the Google AdWords conversion tracking SDK (no registry serves it): receives
// the Play store's install referrer; with no ads server it only logs it.
using Android.Content;
using Android.Util;

namespace Com.Google.Ads.Conversiontracking
{
    public class InstallReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            Log.Debug("GoogleConversionReporter", "Install referrer: " + intent.GetStringExtra("referrer"));
        }
    }
}
