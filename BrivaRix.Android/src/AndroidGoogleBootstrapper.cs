/*
 * Google-store flavour of the Android bootstrapper. It adds Autofac registrations for
 * IGoogleAdWords, IPlayBillingService, IPurchaseService, IGalmeriaService, IUriResolver,
 * IAnalyticsService, IApplicationMarketplace and IAppsFlyerService. Each registration is a lambda,
 * so no service is built until it is first resolved. The Activity, _applicationContext and
 * EventAggregator members are read at that moment, not at registration. Several services resolve
 * DynamicConfig or UserSettings, and Autofac throws at resolve time if those are missing, so they
 * must be registered in the same container.
 */
using Android.App;
using Autofac;
using Slots.Android.GoogleAdWords;
using Slots.Android.Payments;
using Slots.Common.GoogleAdWords;
using Slots.Common.Network;
using Slots.Common.Config;
using Evtero.Android;
using Slots.Common.Authentication;
using Slots.Common;
using BrivaRix.Common;
using BrivaRix.Common.Bootstrapper;
using BrivaRix.Android.Notifications;
using Slots.Common.Analytics;
using Slots.Common.Notifications;
using BrivaRix.Android.Analytics;
using Slots.Common.DeviceInfo;
using Slots.Common.Payments;
using Evtero;
using Slots.Android;
using Slots.Common.AppsFlyer;
using Slots.Android.AppsFlyer;

namespace BrivaRix.Android
{
    /// <summary>
    /// Overrides only RegisterVendorServices; every other part of startup is inherited from
    /// AndroidBootstrapper.
    /// </summary>
    public class AndroidGoogleBootstrapper : AndroidBootstrapper
    {
        /// <summary>
        /// Hands the activity and the early bootstrapper straight to AndroidBootstrapper and keeps
        /// no state of its own.
        /// </summary>
        public AndroidGoogleBootstrapper(AndroidActivity activity, EarlyBootstrapper earlyBootstrapper)
            : base(activity, earlyBootstrapper)
        {
        }

        /// <summary>
        /// Every registration is SingleInstance, so each service is built once, on first resolve,
        /// and then shared. GooglePurchaseService resolves IPlayBillingService, so it uses that
        /// same billing instance. The AdWords and Galmeria services get their SubscribeToEvents
        /// subscription once, when they are built. AdWords and AppsFlyer get the application
        /// context, while the others get the activity.
        /// </summary>
        protected override void RegisterVendorServices(ContainerBuilder builder, Game game)
        {
            // GoogleAdWords
            builder.Register(c =>
                SubscribeToEvents<GoogleAdWords>(new GoogleAdWords(_applicationContext, c.Resolve<DynamicConfig>())))
                .As<IGoogleAdWords>()
                .SingleInstance();

            // PlayBillingService
            builder.Register(
                c => new PlayBillingService((Activity)Activity, string.Empty))
                .As<IPlayBillingService>()
                .SingleInstance();

            // IPurchaseService
            builder.Register(
                c => new GooglePurchaseService(c.Resolve<IPlayBillingService>()))
                .As<IPurchaseService>()
                .SingleInstance();

            // GalmeriaService
            builder.Register(c =>
                SubscribeToEvents<AndroidGalmeriaService>(new AndroidGalmeriaService(Activity,
                                                        c.Resolve<UserService>(),
                                                        EventAggregator,
                                                        c.Resolve<DynamicConfig>(),
                                                        c.Resolve<UserSettings>(),
                                                        c.Resolve<CompatibilityManager>()
                                                        )))
                .As<IGalmeriaService>()
                .SingleInstance();
                                                       
            // UriResolver
            builder.Register(c => new AndroidUriResolver(c.Resolve<DynamicConfig>()))
                .As<IUriResolver>()
                .SingleInstance();

            // Google Analytics
            builder.Register(c => new GoogleAnalyticsService(Activity, c.Resolve<DynamicConfig>()))
                .As<IAnalyticsService>()
                .SingleInstance();

            // Rate Us Native Popup
            builder.Register(c => new AndroidGoogleRateUs(Activity))
                .As<IApplicationMarketplace>()
                .SingleInstance();

            // AppsFlyer
            builder.Register(c => new AppsFlyerGoogleService(_applicationContext, c.Resolve<DynamicConfig>(), c.Resolve<UserSettings>()))
                .As<IAppsFlyerService>()
                .SingleInstance();
        }
    }
}
