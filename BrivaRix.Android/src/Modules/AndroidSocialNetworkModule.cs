/*
 * An Autofac module that registers the Android IAppToLanmezaCommunicator, built from the activity
 * passed to the constructor and a store URL read from DynamicConfig.
 */
using Autofac;
using Lanmeza.Android;
using Lanmeza.Common.Infrastructure;

using Android.App;
using BrivaRix.Common.BootstrapperModules;
using Evtero.Android;
using Slots.Common.Config;

namespace BrivaRix.Android.Modules
{
    internal class AndroidSocialNetworkModule : SocialNetworkModule
    {
        private readonly AndroidActivity _mainActivity;

        public AndroidSocialNetworkModule(AndroidActivity mainActivity)
        {
            _mainActivity = mainActivity;
        }

        protected override void Load(ContainerBuilder container)
        {
            // The lambda runs on the first resolve, and SingleInstance keeps that one instance for
            // the container's lifetime, so the URL is read only once.
            container.Register<IAppToLanmezaCommunicator>(c =>
            {
                var config = c.Resolve<DynamicConfig>();
                var androidUrl = config.GetValueAsString("other:android_lanmeza_appstore_url");
                return new AndroidAppToLanmezaCommunicator(_mainActivity, androidUrl);
            }).SingleInstance();
        }
    }
}
