using Android.Content;
using Com.Appsflyer;
using Slots.Common.AppsFlyer;
using Slots.Common.Config;
using Slots.Common.DeviceInfo;

namespace Slots.Android
{
	/// <summary>
	/// Connects the AppsFlyer SDK to the app. Initialize sets the key from GetAppsFlyerDevId, turns
	/// IMEI collection off and uses the stored user Guid as the AppsFlyer user ID. TrackInstall
	/// then sends tracking with the Android context.
	/// </summary>
	public class AppsFlyerAndroidService : AppsFlyerBase
	{
		protected Context _androidContext;

		private UserSettings _settings;

		public AppsFlyerAndroidService(Context androidContext, DynamicConfig config, UserSettings settings)
			: base(config)
		{
			_androidContext = androidContext;
			_settings = settings;
		}

		/// <summary>
		/// Store-specific subclasses call this first and then set Android ID collection.
		/// </summary>
		public override void Initialize()
		{
			AppsFlyerLib.SetAppsFlyerKey(GetAppsFlyerDevId());
			AppsFlyerLib.SetCollectIMEI(false);
			AppsFlyerLib.AppUserId = _settings.Guid;
		}

		public override void TrackInstall()
		{
			AppsFlyerLib.SendTracking(_androidContext);
		}
	}
}
