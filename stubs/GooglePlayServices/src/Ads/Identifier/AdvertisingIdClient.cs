// A plain stand-in of Google Play services (no registry serves it): this machine has no Play
// services, so the advertising id cannot be read, as on a device without them.
using Android.Content;
using Android.Gms.Common;

namespace Android.Gms.Ads.Identifier
{
    public class AdvertisingIdClient : Java.Lang.Object
    {
        public static Info GetAdvertisingIdInfo(Context context)
        {
            throw new GooglePlayServicesNotAvailableException(ConnectionResult.ServiceMissing);
        }

        public class Info : Java.Lang.Object
        {
            public string Id { get; private set; }

            public bool IsLimitAdTrackingEnabled { get; private set; }
        }
    }
}
