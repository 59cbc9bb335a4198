using Slots.Common.Config;

namespace Slots.Common.AppsFlyer
{
    /// <summary>
    /// The AppsFlyer key comes from the dynamic config; each platform binds the SDK.
    /// </summary>
    public abstract class AppsFlyerBase : IAppsFlyerService
    {
        private readonly DynamicConfig _config;

        protected AppsFlyerBase(DynamicConfig config)
        {
            _config = config;
        }

        public string GetAppsFlyerDevId()
        {
            return _config.GetValueAsString("other:appsflyer_dev_key");
        }

        public abstract void Initialize();

        public abstract void TrackInstall();
    }
}
