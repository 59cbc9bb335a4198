/*
 * Builds stages, substages, preloaders, controllers and transitions, almost all resolved from one
 * child Autofac lifetime scope opened in the constructor. Some methods configure the resolved
 * object before returning it, setting funnel ids, a transaction source or a game subtype.
 * Controllers are attached to their stage, screen or panel, and the three top panel controllers
 * are also registered as listeners on the shared event aggregator. Disposing the factory disposes
 * that scope, which releases the disposable components Autofac tracked in it.
 */
namespace BrivaRix.Common.Stages
{
    using System.Collections.Generic;

    using Autofac;

    using BrivaRix.Common.Managers;
    using BrivaRix.Common.Stages.BuyCoins;
    using BrivaRix.Common.Stages.Jackpot;
    using BrivaRix.Common.Stages.Lobby;
    using BrivaRix.Common.Stages.Lobby.DailyBonus;
    using BrivaRix.Common.Stages.Lobby.Friends;
    using BrivaRix.Common.Stages.Lobby.Gift;
    using BrivaRix.Common.Stages.Lobby.SuperBonus;
    using BrivaRix.Common.Stages.MGAP;
    using BrivaRix.Common.Stages.MysteryGift;
    using BrivaRix.Common.Stages.PayToReplay;
    using BrivaRix.Common.Stages.PersonalOffers;
    using BrivaRix.Common.Stages.Plugin;
    using BrivaRix.Common.Stages.PreLobby;
    using BrivaRix.Common.Stages.Slot;
    using BrivaRix.Common.Stages.Transitions;
    using BrivaRix.Common.Stages.Transitions.Manager;

    using Slots.Common;
    using Slots.Common.Lobby.Model.Games;
    using Slots.Common.Payments;
    using BrivaRix.Common.Stages.DepositBox;

    public class StageFactory : IStageFactory, System.IDisposable
    {
        /// <summary>
        /// Shared aggregator that the top panel controllers are registered with, so they receive
        /// its events.
        /// </summary>
        private readonly EventAggregator _eventAggregator;
        /// <summary>
        /// Child scope that every component here is resolved from. Whether Resolve returns a new or
        /// a shared instance depends on each type's registration in the container.
        /// </summary>
        private readonly ILifetimeScope _lifetimeScope;

        public StageFactory(EventAggregator eventAggregator, IContainer parentContainer)
        {
            _eventAggregator = eventAggregator;
            // Opening a child scope, rather than resolving from the container itself, ties the
            // lifetime of the resolved components to this factory's Dispose.
            _lifetimeScope = parentContainer.BeginLifetimeScope();
        }

        // Stages

        public StageManager StageManager { get; set; }

        /// <summary>
        /// Returned unloaded. Loading and running the stage is left to the caller, as
        /// StageBase.ShowSubStage does for substages.
        /// </summary>
        public PreLobbyStage PreLobbyStage()
        {
            return _lifetimeScope.Resolve<PreLobbyStage>();
        }

        public LobbyStage LobbyStage()
        {
            return _lifetimeScope.Resolve<LobbyStage>();
        }

        public SlotStage SlotStage()
        {
            return _lifetimeScope.Resolve<SlotStage>();
        }

        // SubStages

        public DailyBonusSubStage DailyBonusSubStage()
        {
            return _lifetimeScope.Resolve<DailyBonusSubStage>();
        }

        public SuperBonusSubStage SuperBonusSubStage()
        {
            return _lifetimeScope.Resolve<SuperBonusSubStage>();
        }

        public FriendsSubStage FriendsSubStage()
        {
            return _lifetimeScope.Resolve<FriendsSubStage>();
        }

        public LobbyPreloader LobbyPreloader()
        {
            return _lifetimeScope.Resolve<LobbyPreloader>();
        }

        public PayToReplaySubStage PayToReplaySubStage()
        {
            return _lifetimeScope.Resolve<PayToReplaySubStage>();
        }

        public MysteryGiftSubStage MysteryGiftSubStage()
        {
            return _lifetimeScope.Resolve<MysteryGiftSubStage>();
        }

        public MGAPSubStage MGAPSubStage()
        {
            return _lifetimeScope.Resolve<MGAPSubStage>();
        }

        public DosSubStage DosSubStage()
        {
            return _lifetimeScope.Resolve<DosSubStage>();
        }

        public GiftSubStage GiftSubStage()
        {
            return _lifetimeScope.Resolve<GiftSubStage>();
        }

        public CompensationMinigameSubStage CompensationMinigameSubStage()
        {
            return _lifetimeScope.Resolve<CompensationMinigameSubStage>();
        }

        public JackpotMinigameSubStage JackpotMinigameSubStage()
        {
            return _lifetimeScope.Resolve<JackpotMinigameSubStage>();
        }

        public EligibilitySubStage EligibilitySubStage()
        {
            return _lifetimeScope.Resolve<EligibilitySubStage>();
        }

        public PersonalOfferSubStage PersonalOfferSubStage(ulong? tranFunnelId)
        {
            // Resolves the substage, then sets the funnel id (which may be null) before the caller
            // loads it.
            var stage = _lifetimeScope.Resolve<PersonalOfferSubStage>();
            stage.SetTranFunnelId(tranFunnelId);
            return stage;
        }

        public SettingsSubStage SettingsSubStage()
        {
            return _lifetimeScope.Resolve<SettingsSubStage>();
        }

        public BuyCoinsSubStage BuyCoinsSubStage(TransactionSource transactionSource)
        {
            BuyCoinsSubStage stage = _lifetimeScope.Resolve<BuyCoinsSubStage>();
            // The transaction source is assigned after resolution, so the substage's constructor
            // cannot see it.
            stage.TransactionSource = transactionSource;
            return stage;
        }


        public DoubleXp.BuyDoubleXpSubStage BuyDoubleXpSubStage(ulong? tranFunnelId)
        {
            DoubleXp.BuyDoubleXpSubStage stage = _lifetimeScope.Resolve<DoubleXp.BuyDoubleXpSubStage>();
            stage.SetTranFunnelId(tranFunnelId);
            return stage;
        }

        public BuyMachine.BuyMachineSubStage BuyMachineSubStage(int gameSubTypeId, ulong? tranFunnelId)
        {
            BuyMachine.BuyMachineSubStage buyMachineSubStage = _lifetimeScope.Resolve<BuyMachine.BuyMachineSubStage>();
            // Both setters run on the resolved instance before it is returned, so the caller
            // receives it already configured for that machine subtype and funnel.
            buyMachineSubStage.SetGameSubTypeId(gameSubTypeId);
            buyMachineSubStage.SetTranFunnelId(tranFunnelId);
            return buyMachineSubStage;
        }

        public PluginStage PluginStage()
        {
            return _lifetimeScope.Resolve<PluginStage>();
        }

        /// <summary>
        /// Attaches the controller to the lobby stage, then registers it with the aggregator so it
        /// receives published events. The method is virtual, so a derived factory can supply a
        /// different controller.
        /// </summary>
        public virtual ILobbyTopPanelController LobbyTopPanelController(LobbyStage lobbyStage)
        {
            var topPanelController = _lifetimeScope.Resolve<ILobbyTopPanelController>();
            topPanelController.AttachView(lobbyStage);
            _eventAggregator.AddListener(topPanelController);

            return topPanelController;
        }

        public PluginStage.TopPanelController PluginTopPanelController(PluginStage pluginStage)
        {
            var topPanelController = _lifetimeScope.Resolve<PluginStage.TopPanelController>();
            // Same pattern as the lobby top panel: attach to the plugin stage, then register as an
            // event listener.
            topPanelController.Attach(pluginStage);
            _eventAggregator.AddListener(topPanelController);
            return topPanelController;
        }

        public SlotStage.TopPanelController SlotTopPanelController(SlotStage slotStage)
        {
            // Nested controller type of SlotStage. It is attached to the given slot stage and
            // registered on the aggregator like the other top panels.
            var topPanelController = _lifetimeScope.Resolve<SlotStage.TopPanelController>();
            topPanelController.Attach(slotStage);
            _eventAggregator.AddListener(topPanelController);
            return topPanelController;
        }

        public PluginContestsController PluginContestController(GameSubType gameInfo, Screens.IViewContext viewContext)
        {
            // Unlike the top panels, this controller is only attached to the game and view; it is
            // not registered with the aggregator.
            var controller = _lifetimeScope.Resolve<PluginContestsController>();
            controller.AttachView(gameInfo, viewContext);

            return controller;
        }

        public ILobbyContestsController LobbyContestsController(Screens.Lobby.ILobbyScreen lobbyScreen)
        {
            // Resolved as the concrete LobbyContestsController and returned through its interface
            // after the lobby screen is attached.
            var lobbyContestsController = _lifetimeScope.Resolve<LobbyContestsController>();
            lobbyContestsController.Attach(lobbyScreen);

            return lobbyContestsController;
        }

        public LobbyBonusController LobbyBonusController(Screens.IBottomPanel bottomPanel, Screens.Lobby.ILobbyScreen lobbyScreen, 
            System.Threading.CancellationToken lobbyCancellationToken)
        {
            var lobbyBonusController = _lifetimeScope.Resolve<LobbyBonusController>();
            // The lobby's cancellation token is passed through Init together with the bottom panel
            // and the lobby screen.
            lobbyBonusController.Init(bottomPanel, lobbyScreen, lobbyCancellationToken);

            return lobbyBonusController;
        }


        public PreloaderBase PluginPreloader()
        {
            // Resolves the concrete PluginPreloader and returns it as the PreloaderBase type.
            return _lifetimeScope.Resolve<PluginPreloader>();
        }

        public Panels.IBottomPanelController BottomPanelController(BrivaRix.Common.Stages.Lobby.LobbyStage lobbyStage, Screens.IBottomPanel bottomPanel)
        {
            // Created with new rather than resolved, so the scope neither injects its dependencies
            // nor disposes it. Only the bottom panel is passed in.
            var lobbyBottomPanelController = new LobbyStage.BottomPanelController(bottomPanel);
            lobbyBottomPanelController.Attach(lobbyStage);

            return lobbyBottomPanelController;
        }

        public virtual BeSocialController BeSocialController()
        {
            return _lifetimeScope.Resolve<BeSocialController>();
        }

        // Transitions

        public IEnumerable<TransitionBase> GetStageTransitions()
        {
            // This is an iterator: the transitions are built, and their dependencies resolved,
            // only when the sequence is enumerated. Each enumeration creates new transition
            // objects.
            yield return new FromSlotsToLobbyTransition(_lifetimeScope.Resolve<ApplicationEventsAggregator>());
            yield return new FromAnywhereToAnywhereExceptPrelobbyTransition(_lifetimeScope.Resolve<DeeplinkController>());
        }


        // AdditionStages

        public LevelUpSubStage LevelUpSubStage()
        {
            return _lifetimeScope.Resolve<LevelUpSubStage>();
        }

        public MachineUnlockedSubStage MachineUnlockedSubStage()
        {
            // Autofac supplies the IScreenFactory that this substage's constructor requires.
            return _lifetimeScope.Resolve<MachineUnlockedSubStage>();
        }

        public DepositBoxSubStage DepositBoxSubStage()
        {
            return _lifetimeScope.Resolve<DepositBoxSubStage>();
        }

        public DepositBoxVideoSubStage DepositBoxVideoSubStage()
        {
            return _lifetimeScope.Resolve<DepositBoxVideoSubStage>();
        }

        public void Dispose()
        {
            // Components created through the scope that implement IDisposable are disposed with
            // it, so stages and controllers obtained here must not outlive the factory.
            _lifetimeScope.Dispose(); 
        }

    }
}
