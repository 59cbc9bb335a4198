using Android.Content;
using Com.Appsflyer;
using Slots.Common.Config;
using Slots.Common.DeviceInfo;

namespace Slots.Android.AppsFlyer
{
	/// <summary>
	/// AppsFlyer setup for the Google build: it runs the shared initialization and then turns
	/// Android ID collection off.
	/// </summary>
	public class AppsFlyerGoogleService : AppsFlyerAndroidService
	{
		public AppsFlyerGoogleService(Context androidContext, DynamicConfig config, UserSettings settings)
			: base(androidContext, config, settings)
		{
		}

		public override void Initialize()
		{
			base.Initialize();
			AppsFlyerLib.SetCollectAndroidID(false);
		}
	}
}
