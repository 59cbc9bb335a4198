/*
 * Holds process-wide references to game services for code that reads them statically. The static
 * constructor creates the deeplinking service and device screen up front. Initialize later fills
 * in the rest by resolving them from the Autofac container, then sets up the game timer, analytics
 * and event streaming before marking the holder initialized. DeInitialize clears some of the
 * references and the flag, and Get resolves any type from the stored container.
 */
using System;
using Autofac;
using BrivaRix.Common.Managers.TotalRewardSocial;
using BrivaRix.Common.Screens.Overlay;
using Evtero;
using Newtonsoft.Json;
using Slots.Common;
using Slots.Common.Analytics;
using Slots.Common.Analytics.EventStreaming;
using Slots.Common.DeviceInfo;
using Slots.Common.Navigation;
using Slots.Common.Utils;

namespace BrivaRix.Common
{
    /// <summary>
    /// Holder for widely used dependencies and singletons
    /// </summary>
    [Obsolete("Not used anymore, cuz it very hard to testing ", false)]
    public static class Static
    {
        /// <summary>
        /// Runs once before the first access to any member, so these two services exist even before
        /// Initialize is called.
        /// </summary>
        static Static()
        {
            DeeplinkingService = new DeeplinkingService();
            DeviceScreen = new DeviceScreen();
        }

        /// <summary>
        /// Deeplinking service
        /// </summary>
        public static DeeplinkingService DeeplinkingService { get; private set; }

        /// <summary>
        /// Navigation stack managing service
        /// </summary>
        public static NavigationStackService NavigationStack { get; set; }

        /// <summary>
        /// Reference to game itself
        /// </summary>
        public static BrivaRixGame Game { get; private set; }

        /// <summary>
        /// Device screen grid representation
        /// </summary>
        public static DeviceScreen DeviceScreen { get; private set; }

        /// <summary>
        /// Loading resource manager
        /// </summary>
        public static ResourceManager ResourceManager { get; private set; }

        /// <summary>
        /// Game's main dispatcher
        /// </summary>
        public static Dispatch Dispatcher { get; private set; }

        /// <summary>
        /// Device environment description
        /// </summary>
        public static DeviceEnvironment DeviceEnvironment { get; private set; }

        public static ILoadingOverlayManager OverlayManager { get; private set; }

        public static SoundManager SoundManager { get; private set; }

        public static DeeplinkController DeeplinkController { get; private set; }

        static IContainer _container;

        /// <summary>
        /// Creates global access dependencies
        /// </summary>
        public static void Initialize(BrivaRixGame brivaRixGame, IContainer container, Slots.Common.DeviceInfo.IDeviceInfo deviceInfo)
        {
            // The container is stored first because Get and the event-stream status callback both
            // resolve from it later.
            _container = container;
            Game = brivaRixGame;
            DeviceEnvironment = _container.Resolve<DeviceEnvironment>();
            OverlayManager = _container.Resolve<ILoadingOverlayManager>();
            SoundManager = _container.Resolve<SoundManager>();
            ResourceManager = _container.Resolve<ResourceManager>();
            NavigationStack = _container.Resolve<NavigationStackService>();
            Dispatcher = _container.Resolve<Dispatch>();
            DeeplinkController = _container.Resolve<DeeplinkController>(); 

            // The timer, analytics and event stream are set up after the properties are assigned;
            // the event stream reads Game.Platform, so Game must already be set.
            GameTimer.SetDefaultPulser(Game);
            Analytics.Initialize(_container.Resolve<IAnalyticsService>());
            // The status callback resolves TrsController from the container on every call and
            // returns its CurrentStatus as the enum's integer value in text, so a status with
            // value 2 yields "2".
            EventStream.Initialize(deviceInfo,
                                   _container.Resolve<Slots.Common.GameSession>(),
                                   _container.Resolve<Slots.Common.DeviceInfo.UserSettings>(),
                                   _container.Resolve<Slots.Common.IIdService>(),
                                   _container.Resolve<Slots.Common.Network.IUriResolver>(),
                                   Game.Platform.FileSystem,
                                   () => ((int)container.Resolve<TrsController>().CurrentStatus).ToString());
            // Set last, so IsInitialized becomes true only after every resolve and setup call
            // above has finished without throwing.
            IsInitialized = true;
        }

        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// Clears only the game, environment, overlay, sound, dispatcher and deeplink controller.
        /// ResourceManager, NavigationStack, DeeplinkingService, DeviceScreen and the stored
        /// container keep their values, so Get still resolves afterwards.
        /// </summary>
        public static void DeInitialize()
        {
            IsInitialized = false;
            Game = null;
            DeviceEnvironment = null;
            OverlayManager = null;
            SoundManager = null;
            Dispatcher = null;
            DeeplinkController = null;
        }

        [Obsolete("This method should be used in exceptional cases, as direct dependency resolving breaks testability of the component. " +
        "http://blog.example/2010/02/03/ServiceLocatorisanAnti-Pattern/")]
        public static T Get<T>() {
            return _container.Resolve<T>();
        }
    }
}
