/*
 * Sets up the Android half of the app's dependency container. The constructor keeps the activity
 * and its application context and sets static flags for the content folder, click sound and device
 * type. RegisterPlatformServices first runs the base registrations, then adds Android
 * implementations as single instances. Many of the registration lambdas capture the activity or
 * context fields and use them only when a service is first resolved. TrackInstall then reads the
 * AppsFlyer service back out of the built container.
 */
using System;
using Android.Content;
using Android.OS;
using ApiCommunication.Network;
using Autofac;
using BrivaRix.Android.Modules;
using BrivaRix.Common.Bootstrapper;
using BrivaRix.Common.Managers.TotalRewardSocial;
using Core;
using Core.Network;
using Evtero;
using Evtero.Android;
using Slots.Android;
using Slots.Android.Notifications;
using Slots.Common;
using Slots.Common.AdExchange;
using Slots.Common.AppsFlyer;
using Slots.Common.Authentication.SocialNetwork;
using Slots.Common.Config;
using Slots.Common.Content;
using Slots.Common.DeviceInfo;
using Slots.Common.GoogleAdWords;
using Slots.Common.Machines;
using Slots.Common.Notifications;
using Slots.Common.Utils;
using XLog.Android;
using Core.Threading;

namespace BrivaRix.Android
{
	/// <summary>
	/// Registers the Android implementations of the platform services; subclasses add vendor
	/// services last.
	/// </summary>
	public abstract class AndroidBootstrapper : BootstrapperBase
	{
		/// <summary>
		/// Both fields are set in the constructor, before any registration lambda can run, so
		/// resolved services always see a non-null activity and context.
		/// </summary>
		protected readonly AndroidActivity _activity;
		protected readonly Context _applicationContext;
		private readonly EarlyBootstrapper _earlyBootstrapper;

		protected AndroidActivity Activity
		{
			get { return _activity; }
		}

		protected AndroidBootstrapper(AndroidActivity activity, EarlyBootstrapper earlyBootstrapper) : base(earlyBootstrapper)
		{
			// The application context is read from the activity, so a null activity fails here
			// with a NullReferenceException.
			_applicationContext = activity.ApplicationContext;
			_activity = activity;
            // Downloaded content goes to the app's personal folder.
            ConstantsAndOverrides.ExternalContentFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
			SoundManager.DisableClickSound = false;
			// Marks first-generation Kindle devices by an OS release starting with "2.3" and a
			// model containing "kindle".
			DeviceScreen.IsAmazonKindle1stGen = !string.IsNullOrEmpty(Build.VERSION.Release) && Build.VERSION.Release.StartsWith("2.3") && !string.IsNullOrEmpty(Build.Model) && Build.Model.ToLowerInvariant().Contains("kindle");
		}

		/// <summary>
		/// Called at the end of RegisterPlatformServices with the same builder and game, after
		/// every common Android registration.
		/// </summary>
		protected abstract void RegisterVendorServices(ContainerBuilder builder, Game game);

        protected override PlatformType GetPlatformType()
        {
            return PlatformType.Android;
        }

		protected override string GetPlatformName()
		{
			return "Android";
		}

		protected override void RegisterPlatformServices(ContainerBuilder builder, Game game)
		{
			// The base registrations come first, so an Android registration here for the same
			// service type is added later and wins when Autofac resolves it.
			base.RegisterPlatformServices(builder, game);

			// Services that take a thread environment share this one decorated game-thread
			// instance.
			builder.Register<IThreadEnvironment>(c => new ThreadEnvironmentDecorator(game.Platform.GameThreadEnvironment)).SingleInstance();
			// Builds a chain: the proxy status monitor depends on the network monitor, and the
			// proxy configurator depends on the proxy monitor. Because each is SingleInstance,
			// they all share one network monitor.
			builder.Register<INetworkStatusMonitor>(c => new NetworkStatusMonitor(_applicationContext, c.Resolve<IThreadEnvironment>())).SingleInstance();
			builder.Register<IProxyStatusMonitor>(c => new ProxyStatusMonitor(_applicationContext, c.Resolve<IThreadEnvironment>(), c.Resolve<INetworkStatusMonitor>())).SingleInstance();
			builder.Register<IProxyConfigurator>(c => new ProxyConfigurator(c.Resolve<IProxyStatusMonitor>())).SingleInstance();
			builder.Register<IClipboardManager>(c => new AndroidClipboard(_activity)).SingleInstance();
			// The settings store is named "UserSettings". This single IKeyValueStorage instance is
			// also passed to the Perion service below.
			builder.Register<IKeyValueStorage>(c => new SettingsStorage(_activity.ApplicationContext, "UserSettings")).SingleInstance();
			builder.RegisterModule(new AndroidSocialNetworkModule(_activity));
			builder.Register<IBrowser>(c => new AndroidBrowser(_activity)).SingleInstance();
			builder.Register<IStorage>(c => new AndroidStorage()).SingleInstance();
			builder.Register<IOneRewardWidget>(c => new OneRewardWidget()).SingleInstance();
			builder.Register<INotificationProcessor>(c => new AndroidNotificationProcessor(_activity.ApplicationContext)).SingleInstance();
			// The object returned by SubscribeToEvents is what the container caches and hands out
			// as the PerionServiceBase instance.
			builder.Register<PerionServiceBase>(c => SubscribeToEvents(new AndroidPerionService(_activity, c.Resolve<IKeyValueStorage>(), DeviceInfo, c.Resolve<Slots.Common.DeviceInfo.UserSettings>(), c.Resolve<DynamicConfig>(), c.Resolve<GlobalClientSettings>()))).SingleInstance();
			builder.Register<IPathResolver>(c => new AndroidFontPathResolver()).SingleInstance();
            builder.Register<IIdService>(c => new AndroidIdService(DeviceInfo, c.Resolve<Slots.Common.DeviceInfo.UserSettings>(), _activity)).SingleInstance();
			// The connection manager is given the raw game thread environment rather than the
			// resolved IThreadEnvironment decorator that the monitors use.
			builder.Register(c => SubscribeToEvents(new Slots.Android.AndroidConnectionManager(_applicationContext, game.Platform.GameThreadEnvironment))).As<INetworkConnectionManager>().SingleInstance();
			// Google AdWords is optional, so a null is passed when it is not registered.
			builder.Register(c => new AndroidLateInitializer(c.Resolve<IGalmeriaService>(), c.Resolve<PerionServiceBase>(), c.Resolve<ISocialService>(), c.Resolve<Slots.Common.DeviceInfo.UserSettings>(), c.ResolveOptional<IGoogleAdWords>())).As<ILateInitializer>().SingleInstance();

			// Vendor registrations run after the common ones; Autofac resolves the last
			// registration, so they can override.
			RegisterVendorServices(builder, game);
		}

		/// <summary>
		/// Resolves from Container, so it depends on the container having been built from these
		/// registrations.
		/// </summary>
		protected override void TrackInstall()
		{
			var appsFlyerService = Container.Resolve<IAppsFlyerService>();
			// The AppsFlyer service must be initialized before the install is tracked.
			appsFlyerService.Initialize();
			appsFlyerService.TrackInstall();
		}
	}
}
