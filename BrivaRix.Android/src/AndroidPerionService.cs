/*
 * Ad-exchange service built on PerionServiceBase and gated by
 * GlobalClientSettings.IsPerionEnabled. The constructor only takes the SDK singleton. Initialize
 * starts the SDK, and only when the setting is on. The other overrides return at once when the
 * setting is off.
 */
using Com.Perion.Lightbox;

using Slots.Common.AdExchange;
using Slots.Common.DeviceInfo;
using Slots.Common.Config;

using XLog;
using System.Collections.Generic;
using Android.App;
using Evtero.Android;
using Slots.Common;

namespace BrivaRix.Android
{
    public class AndroidPerionService : PerionServiceBase
    {
        LightboxOpenSDK _perion;
        AndroidActivity _activity;
        private const string _appKey = "YOUR_PERION_APP_KEY";

        public AndroidPerionService(AndroidActivity activity, IKeyValueStorage keyValueStorage, IDeviceInfo deviceInfo, UserSettings userSettings, DynamicConfig dynamicConfig, GlobalClientSettings globalClientSetting):
            base(keyValueStorage, deviceInfo, userSettings, dynamicConfig, globalClientSetting)
        {
            _perion = LightboxOpenSDK.Instance;
            _activity = activity;
        }

        public override void Initialize()
        {
            // The flag is read on every call, so a change to the setting after construction still
            // counts here.
            if (_globalClientSettings.IsPerionEnabled == false)
            {
                return;
            }
            // The SDK gets the application context rather than the activity, together with the
            // fixed app key.
            _perion.Initialize(_activity.ApplicationContext, _appKey);
        }

        public override void ReportInAppPurchaseWithCurrency(string currencyType, double amount, string productId, string title, string itemDescription)
        {
            if (_globalClientSettings.IsPerionEnabled == false)
            {
                return;
            }
        }

        public override void LogEvent(string eventName, Dictionary<string, string> parameters)
        {
            if (_globalClientSettings.IsPerionEnabled == false)
            {
                return;
            }
        }
    }
}
