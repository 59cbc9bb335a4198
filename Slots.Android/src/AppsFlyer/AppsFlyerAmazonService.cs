using Android.Content;
using Com.Appsflyer;
using Slots.Common.Config;
using Slots.Common.DeviceInfo;

namespace Slots.Android.AppsFlyer
{
	/// <summary>
	/// AppsFlyer setup for the Amazon build: it runs the shared initialization and then turns
	/// Android ID collection on.
	/// </summary>
	public class AppsFlyerAmazonService : AppsFlyerAndroidService
	{
		public AppsFlyerAmazonService(Context androidContext, DynamicConfig config, UserSettings settings)
			: base(androidContext, config, settings)
		{
		}

		public override void Initialize()
		{
			base.Initialize();
			AppsFlyerLib.SetCollectAndroidID(true);
		}
	}
}
