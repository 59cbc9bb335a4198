/*
 * Abstract base for a platform's ad exchange binding. Subclasses implement startup, purchase
 * reporting and event logging, and read the shared dependencies through the protected fields. The
 * constructor only stores the five references it is given and does not check them for null.
 */
using System.Collections.Generic;
using Slots.Common.Config;
using Slots.Common.DeviceInfo;

namespace Slots.Common.AdExchange
{
    /// <summary>
    /// The Perion ad exchange: started late, it is told of purchases and events; each platform
    /// binds its SDK.
    /// </summary>
    public abstract class PerionServiceBase
    {
        /// <summary>
        /// Protected so subclasses use them directly; the base class never reads them itself.
        /// </summary>
        protected readonly IKeyValueStorage _keyValueStorage;
        protected readonly IDeviceInfo _deviceInfo;
        protected readonly UserSettings _userSettings;
        protected readonly DynamicConfig _dynamicConfig;
        protected readonly GlobalClientSettings _globalClientSettings;

        protected PerionServiceBase(IKeyValueStorage keyValueStorage, IDeviceInfo deviceInfo, UserSettings userSettings,
            DynamicConfig dynamicConfig, GlobalClientSettings globalClientSettings)
        {
            _keyValueStorage = keyValueStorage;
            _deviceInfo = deviceInfo;
            _userSettings = userSettings;
            _dynamicConfig = dynamicConfig;
            _globalClientSettings = globalClientSettings;
        }

        public abstract void Initialize();

        /// <summary>
        /// Receives the currency type and amount separately from the product id, title and
        /// description, and leaves all handling to the subclass.
        /// </summary>
        public abstract void ReportInAppPurchaseWithCurrency(string currencyType, double amount, string productId, string title, string itemDescription);

        public abstract void LogEvent(string eventName, Dictionary<string, string> parameters);
    }
}
