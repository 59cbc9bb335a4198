/*
 * Device info for this build variant, which fills in the two client types the base leaves
 * abstract: a store-specific type when standalone, and the shared Android type otherwise.
 */
using Android.App;
using Slots.Common.DeviceInfo;

namespace BrivaRix.Android
{
	public class AndroidAmazonDeviceInfo : AndroidDeviceInfoBase
	{
		public AndroidAmazonDeviceInfo(Activity activity)
			: base(activity)
		{
		}

        public override ClientType StandaloneClientType
        {
            get { return ClientType.LantavexDroidAmazon; }
        }

		public override ClientType SocialNetworkClientType
		{
            get { return ClientType.LantavexDroid; }
		}
	}
}
