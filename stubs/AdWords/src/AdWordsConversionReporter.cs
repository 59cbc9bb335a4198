// A plain stand-in of the Google AdWords conversion tracking SDK (no registry serves it): there is
// no ads server here, so a conversion is only logged.
using Android.Content;
using Android.Util;

namespace Com.Google.Ads.Conversiontracking
{
    public class AdWordsConversionReporter : Java.Lang.Object
    {
        public static void ReportWithConversionId(Context context, string conversionId, string label, string value, bool isRepeatable)
        {
            Log.Debug("GoogleConversionReporter", "Conversion " + conversionId + "/" + label + " value=" + value + " repeatable=" + isRepeatable);
        }
    }
}
