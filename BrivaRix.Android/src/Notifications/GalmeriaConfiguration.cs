/*
 * Fills the SDK's Configuration object with the app keys and the inbox flag. The default activity
 * class is assigned only when one is given; otherwise whatever the base holds stays.
 */
using Com.Galmeria;

namespace BrivaRix.Android.Notifications
{
    public class GalmeriaConfiguration : Configuration
    {
        public GalmeriaConfiguration(string appSdkKey, string appSecretKey, bool galmeriaInboxEnabled = true, string appDefaultActivityClass = null)
        {
            AppSDKKey = appSdkKey;
            AppSecretKey = appSecretKey;

            GalmeriaInboxEnable = galmeriaInboxEnabled;

            if (appDefaultActivityClass != null)
            {
                AppDefaultActivityClass = appDefaultActivityClass;
            }
        }
    }
}
