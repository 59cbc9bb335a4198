// A plain stand-in of the Google AdWords conversion tracking SDK (no registry serves it): keeps
// which conversion ids have automated usage reporting turned off; reports nothing.
using System.Collections.Generic;
using Android.Content;

namespace Com.Google.Ads.Conversiontracking
{
    public class AdWordsAutomatedUsageReporter : Java.Lang.Object
    {
        private static readonly HashSet<string> Disabled = new HashSet<string>();

        public static void DisableAutomatedUsageReporting(Context context, string conversionId)
        {
            lock (Disabled)
            {
                Disabled.Add(conversionId);
            }
        }
    }
}
