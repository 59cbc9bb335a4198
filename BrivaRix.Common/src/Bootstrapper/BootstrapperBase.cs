/*
 * Builds the Autofac container for the game. CreateContainer first makes one event aggregator,
 * which the container and the static user status model share. It then registers the common
 * services and lets the platform subclass add or override registrations. Finally it builds the
 * container and calls the platform's install tracking. Most services are single instances, while
 * stages, sub-stages and per-screen controllers get a new object on each resolve. Services whose
 * OnActivated hook calls SubscribeToEvents join the aggregator's listeners when they are first
 * created.
 */
using System;
using System.Net.Http;
using ApiCommunication.API.Infra;
using ApiCommunication.API.Infra.Conveyor;
using ApiCommunication.Http;
using Autofac;
using BrivaRix.Common.Bonuses;
using BrivaRix.Common.BootstrapperModules;
using BrivaRix.Common.Managers;
using BrivaRix.Common.Managers.Contests;
using BrivaRix.Common.Managers.Gifts;
using BrivaRix.Common.Managers.InApp;
using BrivaRix.Common.Managers.Jackpot;
using BrivaRix.Common.Managers.Plugins;
using BrivaRix.Common.Managers.TotalRewardSocial;
using BrivaRix.Common.Screens;
using BrivaRix.Common.Screens.Overlay;
using BrivaRix.Common.Stages;
using BrivaRix.Common.Stages.Lobby;
using BrivaRix.Common.Stages.Plugin;
using BrivaRix.Common.Stages.PreLobby;
using BrivaRix.Common.Managers.AccountRestoration;
using BrivaRix.Common.Managers.DepositBox;
using BrivaRix.Common.Managers.Leaderboard;
using BrivaRix.Common.Managers.Payments;
using BrivaRix.Common.Managers.Rooms;
using BrivaRix.Common.Managers.SocialSharing;
using BrivaRix.Common.Payment;
using BrivaRix.Common.Stages.BuyCoins;
using BrivaRix.Common.Stages.BuyMachine;
using BrivaRix.Common.Stages.DepositBox;
using BrivaRix.Common.Stages.DoubleXp;
using BrivaRix.Common.Stages.Jackpot;
using BrivaRix.Common.Stages.Lobby.DailyBonus;
using BrivaRix.Common.Stages.Lobby.Friends;
using BrivaRix.Common.Stages.Lobby.Gift;
using BrivaRix.Common.Stages.Lobby.InApp;
using BrivaRix.Common.Stages.Lobby.SuperBonus;
using BrivaRix.Common.Stages.MGAP;
using BrivaRix.Common.Stages.MysteryGift;
using BrivaRix.Common.Stages.PayToReplay;
using BrivaRix.Common.Stages.PersonalOffers;
using BrivaRix.Common.Stages.Slot;
using Evtero;
using Evtero.Content;
using Slots.Common;
using Slots.Common.Config;
using Slots.Common.DeviceInfo;
using Slots.Common.Navigation;
using Slots.Common.API.Model.Jackpot;
using Slots.Common.Authentication;
using Slots.Common.Authentication.Flow;
using Slots.Common.Authentication.SocialNetwork;
using Slots.Common.Cache;
using Slots.Common.Events.Jackpot;
using Slots.Common.Lobby;
using Slots.Common.Lobby.Model.Bonus;
using Slots.Common.Lobby.Model.Contests.Response;
using Slots.Common.Network;
using Slots.Common.Analytics.EventStreaming;
using Slots.Common.Machines;
using Slots.Common.Payments;
using Slots.Common.RemoteAssets;
using Slots.Common.Utils;
using Slots.Common.Plugin;
using Core.Http;
using Core.Network;
using XLog;

namespace BrivaRix.Common.Bootstrapper
{
    /// <summary>
    /// The composition root: builds the container of the app's services, managers and stages for a
    /// game; each platform adds its own services in RegisterPlatformServices.
    /// </summary>
    public abstract class BootstrapperBase
    {
        private static readonly Logger Log = LogManager.Default.GetLogger(typeof(BootstrapperBase).Name);

        /// <summary>
        /// Supplies the device info that is registered in the container.
        /// </summary>
        private readonly EarlyBootstrapper _earlyBootstrapper;

        /// <summary>
        /// Only subclasses can call this, since the class is abstract.
        /// </summary>
        protected BootstrapperBase(EarlyBootstrapper earlyBootstrapper)
        {
            _earlyBootstrapper = earlyBootstrapper;
        }

        /// <summary>
        /// Null until Build has run.
        /// </summary>
        public IContainer Container { get; private set; }

        /// <summary>
        /// Reads through to the early bootstrapper on every access, so it works before
        /// CreateContainer has run; BrivaRixGame also passes it to Static.Initialize.
        /// </summary>
        public IDeviceInfo DeviceInfo
        {
            get { return _earlyBootstrapper.DeviceInfo; }
        }

        /// <summary>
        /// Null until CreateContainer runs, and replaced by a new aggregator on each call;
        /// SubscribeToEvents and the StageFactory registration read it.
        /// </summary>
        protected EventAggregator EventAggregator { get; private set; }

        protected abstract PlatformType GetPlatformType();

        protected abstract string GetPlatformName();

        /// <summary>
        /// Called after Build has assigned Container, so an override can resolve services from it.
        /// </summary>
        protected abstract void TrackInstall();

        /// <summary>
        /// The app's services first, then the platform's (which may override them), then the install
        /// is tracked.
        /// </summary>
        public IContainer CreateContainer(BrivaRixGame game)
        {
            Log.Info(string.Format("Building the container for {0} ({1})", GetPlatformName(), GetPlatformType()));
            // Created before any registration, because RegisterServices registers this very
            // instance and the OnActivated hooks add listeners to it.
            EventAggregator = new EventAggregator(game.Platform.GameThreadEnvironment);
            // A static field, so it outlives this container and is overwritten by the next
            // CreateContainer call.
            UserStausEventModel.Aggregator = EventAggregator;

            var builder = new ContainerBuilder();
            // Order matters here: Autofac resolves the last registration of a service by default,
            // so registrations made by the platform override the common ones.
            RegisterServices(builder, game);
            RegisterPlatformServices(builder, game);
            // Build resolves AutoActivate components, such as the notifications scheduler, before
            // the Container property is assigned.
            Container = builder.Build();

            TrackInstall();
            return Container;
        }

        /// <summary>
        /// Empty by default; a platform overrides it to add registrations. It receives the base
        /// Game type rather than the game subclass.
        /// </summary>
        protected virtual void RegisterPlatformServices(ContainerBuilder builder, Game game)
        {
        }

        /// <summary>
        /// Adds the service to the event aggregator's listeners.
        /// </summary>
        protected T SubscribeToEvents<T>(T service)
        {
            // Every caller below is an OnActivated hook on a SingleInstance registration, so each
            // service is added exactly once, when it is first created. The service is returned so
            // the hook stays one expression.
            EventAggregator.AddListener(service);
            return service;
        }

        /// <summary>
        /// Within a group, order matters only where a service is registered twice; the later
        /// registration wins.
        /// </summary>
        private void RegisterServices(ContainerBuilder builder, BrivaRixGame game)
        {
            // This is the same aggregator that SubscribeToEvents adds listeners to.
            builder.RegisterInstance(EventAggregator).As<EventAggregator>().As<IEventAggregator>();
            // One instance under four service types. ExternallyOwned keeps the container from
            // disposing the game; the game disposes the container in its own Dispose.
            builder.RegisterInstance(game).As<BrivaRixGame>().As<SlotsGame>().As<Game>().As<IFramePulse>().ExternallyOwned();
            // Also externally owned, because the platform and the component manager belong to the
            // game.
            builder.RegisterInstance(game.Platform).As<IPlatform>().ExternallyOwned();
            builder.RegisterInstance(game.ComponentManager).As<IComponentManager>().ExternallyOwned();
            // Unlike the instances above, this one is not ExternallyOwned, so disposing the
            // container disposes it if it is disposable.
            builder.RegisterInstance(DeviceInfo).As<IDeviceInfo>();

            // What Static.Initialize resolves.
            builder.RegisterType<DeviceEnvironment>().SingleInstance();
            // Registered only as the interface; LoadingOverlayManager itself cannot be resolved.
            builder.RegisterType<LoadingOverlayManager>().As<ILoadingOverlayManager>().SingleInstance();
            // Built by hand from the resource manager's sounds content manager; the first resolve
            // also creates the single ResourceManager and UserSettings if they do not exist yet.
            builder.Register(c => new SoundManager(c.Resolve<IPlatform>(), c.Resolve<ResourceManager>().SoundsContentManager, c.Resolve<UserSettings>())).SingleInstance();
            // After construction, it receives the DownloadAssetsController registered below as its
            // ISpecialAssetsManager; this runs once, since ResourceManager is a single instance.
            builder.RegisterType<ResourceManager>().As<ResourceManager>().As<IResourceManager>()
                .OnActivated(e => e.Instance.SetSpecialAssetsManager(e.Context.Resolve<ISpecialAssetsManager>())).SingleInstance();
            builder.RegisterType<NavigationStackService>().SingleInstance();
            builder.RegisterType<Dispatch>().SingleInstance();
            builder.RegisterType<DeeplinkController>().SingleInstance();
            builder.RegisterType<GameSession>().As<GameSession>().As<IGameSession>().SingleInstance();
            builder.RegisterType<UserSettings>().SingleInstance();
            builder.RegisterType<TrsController>().As<TrsController>().As<ITrsController>().SingleInstance();

            // The game's lifecycle and the stages up to the pre-lobby.
            builder.RegisterType<DynamicConfig>().AsSelf().As<IDynamicConfig>().SingleInstance();
            builder.RegisterType<RequestManager>().SingleInstance();
            // BrivaRixGame resolves it in Initialize and drives it from Update, Pause and Resume.
            builder.RegisterType<LifecycleManager>().SingleInstance();
            builder.RegisterType<DebugDisplay>().As<IDebugDisplay>().SingleInstance();
            builder.RegisterType<PauseResumeController>().SingleInstance();
            builder.RegisterType<DeviceSpaceController>().SingleInstance();
            builder.RegisterType<DeviceSpaceChecker>().SingleInstance();
            // The lambda runs on the first resolve and reads EventAggregator and Container at that
            // moment; during registration Container is still null. The factory gets the whole
            // container so it can resolve the transient stages registered below.
            builder.Register(c => new StageFactory(EventAggregator, Container)).As<IStageFactory>().As<StageFactory>().SingleInstance();
            // Registered only as IStageManager, and added to the event listeners when first
            // created.
            builder.RegisterType<StageManager>().As<IStageManager>().OnActivated(e => SubscribeToEvents(e.Instance)).SingleInstance();
            builder.RegisterType<SpecialAssetsSwitcher>().SingleInstance();
            builder.RegisterType<FeaturesChecker.FeaturesChecker>().AsSelf().As<FeaturesChecker.IFeaturesChecker>().SingleInstance();
            builder.RegisterType<ScreenFactory>().As<ScreenFactory>().As<IScreenFactory>().SingleInstance();
            builder.RegisterType<RequestFacade>().SingleInstance();
            builder.RegisterType<GoldenRoomManager>().AsSelf().As<IGoldenRoomManager>().SingleInstance();
            builder.RegisterType<GiftManager>().As<GiftManager>().As<IGiftManager>().SingleInstance();
            // No lifetime is given, so each resolve makes a new pre-lobby stage; the same holds
            // for the two preloaders below.
            builder.RegisterType<PreLobbyStage>();
            builder.RegisterType<LobbyPreloader>();
            builder.RegisterType<PluginPreloader>();
            builder.RegisterType<PluginsManager>().AsSelf().As<IPluginsManager>().SingleInstance();
            // Resolvable both as the class and as its interface, as one shared instance that is
            // added to the listeners on creation.
            builder.RegisterType<ContestsManager>().AsSelf().As<IContestsManager>().OnActivated(e => SubscribeToEvents(e.Instance)).SingleInstance();
            builder.RegisterType<InAppManager>().OnActivated(e => SubscribeToEvents(e.Instance)).SingleInstance();
            builder.RegisterType<JackpotController>().SingleInstance();
            builder.RegisterType<MgapBonus>().OnActivated(e => SubscribeToEvents(e.Instance)).SingleInstance();
            // Registered only as IBonus, so DosBonus cannot be resolved by its class.
            builder.RegisterType<DosBonus>().As<IBonus>().OnActivated(e => SubscribeToEvents(e.Instance)).SingleInstance();

            // The lobby, the game stages and what StageFactory resolves for them.
            builder.RegisterType<ApplicationEventsAggregator>().SingleInstance();
            builder.RegisterType<SuperBonus>().SingleInstance();
            builder.RegisterType<RoomsManager>().As<IRoomsManager>().SingleInstance();
            builder.RegisterType<AccountRestorationManager>().SingleInstance();
            builder.RegisterType<MachineUnlockManager>().AsSelf().As<IMachineUnlockManager>().SingleInstance();
            builder.RegisterType<SocialSharingService>().AsSelf().As<ISocialSharingService>().SingleInstance();
            builder.RegisterType<SocialNetworkRewardController>().SingleInstance();
            builder.RegisterType<LeaderboardManager>().SingleInstance();
            builder.RegisterType<MgapBonus.MgapChecker>().OnActivated(e => SubscribeToEvents(e.Instance)).SingleInstance();
            builder.RegisterType<UserAvatarLoader>().AsSelf().As<IUserAvatarLoader>().SingleInstance();
            builder.RegisterType<PaymentPagesManager>().SingleInstance();
            builder.RegisterType<TooltipController>().SingleInstance();
            builder.RegisterType<FullScreenController>().SingleInstance();
            builder.RegisterType<CoinsAnimator>().SingleInstance();
            builder.RegisterType<JackpotTopPanelController>().SingleInstance();
            builder.RegisterType<JackpotMiniGameController>().SingleInstance();
            builder.RegisterType<DepositBoxController>().OnActivated(e => SubscribeToEvents(e.Instance)).SingleInstance();
            builder.RegisterType<BasePaymentPageProvider>().SingleInstance();
            builder.RegisterType<BasePaymentSystem>().SingleInstance();
            builder.RegisterType<PaymentAbstractFactory>().SingleInstance();
            builder.RegisterType<PaymentFacade>().As<IPaymentFacade>().SingleInstance();
            // Registered under whatever type TopPanel() returns; SingleInstance keeps the first
            // result for every later resolve.
            builder.Register(c => c.Resolve<ScreenFactory>().TopPanel()).SingleInstance();
            // From here through the sub-stages there is no lifetime, so each resolve makes a new
            // controller or stage, while the single-instance services they depend on are shared.
            builder.RegisterType<InAppMessageHandler>();
            builder.RegisterType<InviteFriendsController>();
            builder.RegisterType<SendGiftController>();
            builder.RegisterType<BeSocialController>();
            builder.RegisterType<LobbyStage>();
            builder.RegisterType<SlotStage>();
            builder.RegisterType<PluginStage>();
            // The lobby's top panel controller can be resolved only through
            // ILobbyTopPanelController; the slot and plugin versions are resolved by class.
            builder.RegisterType<LobbyStage.TopPanelController>().As<ILobbyTopPanelController>();
            builder.RegisterType<SlotStage.TopPanelController>();
            builder.RegisterType<PluginStage.TopPanelController>();
            builder.RegisterType<LobbyBonusController>();
            builder.RegisterType<LobbyContestsController>();
            builder.RegisterType<PluginContestsController>();
            builder.RegisterType<DailyBonusSubStage>();
            builder.RegisterType<SuperBonusSubStage>();
            builder.RegisterType<FriendsSubStage>();
            builder.RegisterType<GiftSubStage>();
            builder.RegisterType<PayToReplaySubStage>();
            builder.RegisterType<MysteryGiftSubStage>();
            builder.RegisterType<MGAPSubStage>();
            builder.RegisterType<DosSubStage>();
            builder.RegisterType<CompensationMinigameSubStage>();
            builder.RegisterType<JackpotMinigameSubStage>();
            builder.RegisterType<EligibilitySubStage>();
            builder.RegisterType<SettingsSubStage>();
            builder.RegisterType<BuyCoinsSubStage>();
            builder.RegisterType<BuyDoubleXpSubStage>();
            builder.RegisterType<BuyMachineSubStage>();
            builder.RegisterType<LevelUpSubStage>();
            builder.RegisterType<MachineUnlockedSubStage>();
            builder.RegisterType<DepositBoxSubStage>();
            builder.RegisterType<DepositBoxVideoSubStage>();
            builder.RegisterType<PersonalOfferSubStage>();
            // BrivaRixGame resolves this right after the container is built and hands it to
            // DeveloperTools.Dev.
            builder.RegisterType<DeveloperTools.GameDevTools>().As<DeveloperTools.IGameDevTools>().SingleInstance();
            builder.RegisterType<PersonalOffersService>().SingleInstance();
            builder.RegisterType<BonusServiceFacade>().SingleInstance();
            // Listens to the bonus and pause events from the start; nothing else asks for it.
            builder.RegisterType<Notifications.LocalNotificationsScheduler>().OnActivated(e => SubscribeToEvents(e.Instance)).SingleInstance().AutoActivate();
            builder.RegisterType<PersonalOffersTriggersScheduler>().SingleInstance();
            builder.RegisterType<CompatibilityManager>().SingleInstance();
            builder.RegisterType<VirtualKeyboardController>().SingleInstance();
            builder.RegisterType<RemoteAssetsManager>().SingleInstance();
            // Registered only as IMachineManager.
            builder.RegisterType<MachineManager>().As<IMachineManager>().SingleInstance();
            // One factory, the slot-game one, for the stages that take the plugin factory and for the slot stage.
            builder.RegisterType<global::Plugin.Common.Slot.SlotGameFactory>().AsSelf().As<global::Plugin.Common.PluginFactory>().As<IPluginFactory>().SingleInstance();
            // The game stages read the package's common folder; the icon factory is the screen
            // factory's current one.
            builder.Register(c => c.Resolve<ResourceManager>().CommonContentManager).As<IHierarchicContentManager>().As<IContentManager>().ExternallyOwned();
            // Not a single instance, so each resolve calls GetGameIconFactory again and yields the
            // factory the screen factory holds at that moment. Being ExternallyOwned, it is never
            // disposed by the container.
            builder.Register(c => c.Resolve<ScreenFactory>().GetGameIconFactory()).As<IGameIconFactory>().ExternallyOwned();
            // One instance under three services: the assets manager that ResourceManager receives
            // on activation and the features updater are this same object.
            builder.RegisterType<DownloadAssetsController>().AsSelf().As<ISpecialAssetsManager>().As<Slots.Common.RemoteAssets.FeaturesUpdater>().SingleInstance();
            builder.RegisterType<EventStreamWritersFactory>().As<IEventStreamWritersFactory>().SingleInstance();
            builder.RegisterType<PaymentStorage>().As<IPaymentStorage>().SingleInstance();
            builder.RegisterType<PurchaseValidator>().As<IPurchaseValidator>().SingleInstance();

            // The services that talk to the game's server.
            builder.Register(c => new RequestConveyor(new ApiRequestManager(new DtoFormatter(), c.Resolve<HttpService>(), c.Resolve<IUriResolver>())) { Steps = new IRequestConveyorStep[] { new RepeatRequestConveyorStep(c.Resolve<IClientHttpSettings>(), c.Resolve<INetworkStatusMonitor>()) } }).As<IRequestConveyor>().SingleInstance();
            // These are the settings the request conveyor's repeat step resolves; they can also be
            // resolved by class.
            builder.RegisterType<GlobalClientSettings>().As<GlobalClientSettings>().As<IClientHttpSettings>().SingleInstance();
            builder.RegisterType<MaintenanceChecker>().SingleInstance();
            builder.RegisterType<GameService>().SingleInstance();
            builder.RegisterType<LobbyService>().As<LobbyService>().As<ILobbyService>().SingleInstance();
            builder.RegisterType<BonusService>().As<BonusService>().As<IBonusService>().SingleInstance();
            builder.RegisterType<ContestService>().SingleInstance();
            builder.RegisterType<UserService>().SingleInstance();
            builder.RegisterType<AuthenticationFlowFacade>().SingleInstance();
            builder.RegisterType<JackpotApi>().As<JackpotApi>().As<IJackpotMinigameApi>().SingleInstance();
            builder.RegisterType<CacheManager>().SingleInstance();

            // The module adds its registrations to this builder here, after the server services;
            // any later registration of the same service would take precedence.
            HttpModule.Load(builder);
            // HttpService takes the client factory by this name: the module's last HttpClient, which
            // traces when a debugger is attached.
            builder.Register(c =>
                {
                    // The context c is valid only during this resolve, so a lasting context is
                    // resolved from it and captured for the Func to use later.
                    var context = c.Resolve<IComponentContext>();
                    // Each call of the Func resolves HttpClient at call time, under whatever
                    // lifetime the module gave it.
                    return new Func<HttpClient>(() => context.Resolve<HttpClient>());
                })
                .Named<Func<HttpClient>>("WithDebugTraceHandler");
            SocialNetworkModule.Register(builder);
            // No social network SDK is wired into this client: the sign-in stand-in, which signs in
            // the device's profile. Registered last, so it is the ISocialService the module's registration resolves.
            builder.RegisterType<DeviceSocialNetworkService>().As<ISocialService>().SingleInstance();
        }
    }
}
