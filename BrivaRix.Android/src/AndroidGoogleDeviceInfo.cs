/*
 * Device info for the Google build: reports the Google client types and serves the advertising ID
 * and the limit-tracking flag from the shared GPService singleton.
 */
using Android.App;
using Slots.Common.DeviceInfo;

namespace BrivaRix.Android
{
    public class AndroidGoogleDeviceInfo : AndroidDeviceInfoBase
    {
        private GPService _gpService;

        public AndroidGoogleDeviceInfo(Activity activity)
            : base(activity)
        {
            _gpService = GPService.Instance;
            // Each construction initializes the shared singleton again, which clears the cached ID
            // and starts a new lookup, so GetAdvertisingId returns null until that lookup
            // finishes.
            _gpService.Initialize(activity.ApplicationContext);
        }

        public override ClientType StandaloneClientType
        {
            get { return ClientType.Google; }
        }

        public override ClientType SocialNetworkClientType
        {
            get { return ClientType.GooglePlus; }
        }

        public override string GetAdvertisingId()
        {
            return _gpService.AdvertisingId;
        }

        public override bool IsLimitedTracking()
        {
            return _gpService.IsLimitAdTrackingEnabled();
        }
    }
}
