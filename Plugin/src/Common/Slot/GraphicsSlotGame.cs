/*
 * Runs a slot machine on top of a reels game. The constructor layers content managers and gathers
 * slot components from a builder and from the caller. LoadScene then builds the scene and loads
 * the components in staged, cancellable progress steps, while the start-game request is already in
 * flight. It applies the server response, starts the reels game and initializes the components.
 * Once subscribed, reels-game events are re-sent as event-aggregator messages, and spin and
 * scatter results are fetched with retry through the request facade. Wins and stage rewards are
 * credited to the game session and raised through PointsChanged. Deinitialize and Dispose undo the
 * subscriptions, components and content.
 */
namespace Plugin.Common.Slot
{
    using System;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Evtero;
    using Evtero.Content;
    using Evtero.Scene;
    using Evtero.SceneV2;
    using Evtero.SceneV2.Resource;
    using Plugin.Common.NameConventions;
    using Plugin.Common.Slot.Common.Infra;
    using Plugin.Common.Slot.Components;
    using Plugin.Common.Slot.Events;
    using static Plugin.Common.Slot.Events.BetEvents;
    using static Plugin.Common.Slot.Events.ReelsEvents;
    using static Plugin.Common.Slot.Events.SlotEvents;
    using Plugin.Common.Slot.EnvironmentComponents;
    using Plugin.Common.Slot.Factory.Components;
    using Plugin.Common.Slot.Footer;
    using Plugin.Common.Slot.Slot;
    using Plugin.VideoSlot;
    using ReelsEngine;
    using ReelsEngine.BaseGame.ReelNetAPI;
    using ReelsEngine.Lines;
    using ReelsEngine.ReelsSceneObjects;
    using LinesSceneObject = ReelsEngine.ReelsSceneObjects.LinesSceneObject;
    using Slots.Common;
    using Slots.Common.Authentication.SocialNetwork;
    using Slots.Common.DeviceInfo;
    using Slots.Common.Network.ApiRequests;
    using Slots.Common.Plugin;
    using XLog;
    using Slots.Common.Plugin.Model;
    using Slots.Common.Events;
    using ReelsEngine.BaseGame;
    using ReelsEngine.BaseGame.GameStateMachine;
    using ReelsEngine.BaseGame.GameStateMachine.States;

    /// <summary>
    /// T is the concrete reels game driven by this class. After Subscribe registers the instance
    /// with the event aggregator, LinesChanged and Win messages arrive at the Handle overloads
    /// below.
    /// </summary>
    public class GraphicsSlotGame<T> : AbstractSlotGame<T>, IListener<LinesChanged>, IListener<Win>
        where T : BaseReelsGame
    {
        /// <summary>
        /// Taken from the builder right after BuildComponents. Subscribe and Unsubscribe check it
        /// for null, but the footer-forwarding methods use it directly.
        /// </summary>
        private BaseFooterComponent _footerComponent;
        private readonly CommonComponentsBuilder _componentBuilder;
        protected readonly IEventAggregator _eventAggregator;
        protected readonly IContentManager _contentManager;
        /// <summary>
        /// The shared content manager wrapped under "game". _contentManager layers the machine's
        /// own package on top of this one.
        /// </summary>
        private readonly IContentManager _commonSlotContentManager;
        protected readonly GameService _gameService;
        private readonly GameSession _gameSession;
        protected IRequestFacade _requestFacade;
        protected readonly IGraphicsSlotParams _graphicsSlotParams;
        protected readonly GameInfo _gameInfo;
        protected readonly ResponseConverter _respConverter;
        protected readonly SceneBuilder _sceneBuilder;
        private readonly TickableObject _tickable;
        private SceneObject _scene;
        protected LoadContext _loadContext;
        private Preloader _preloader;
        protected MachineEnvironment _gameEnviroment;
        /// <summary>
        /// Created in SetParametrs. LoadScene and DoStartGameRequestAsync both dereference it, so
        /// SetParametrs has to run before loading.
        /// </summary>
        protected ResponseWrapper _responseWrapper;
        private LinesSceneObject _linesSceneObject;
        private ILineModel _linesModel;
        private PluginFeatures _pluginFeatures;
        /// <summary>
        /// Starts false and is set on the first active UpdateSelf. Environment components therefore
        /// get OnSlotStarted exactly once.
        /// </summary>
        private bool _sceneAppeared;
        public event Action Spin;
        public event Action<long> PointsChanged;
        public GameFeatureManager GameFeatureManager { get; private set; }
        public event Action<Awaiter, ExtraWinType, LevelChangedEventArgs> ExtraWinGained;
        public event Action<Awaiter<bool>, LevelChangedEventArgs> LevelChanged;
        public event Action<Awaiter> FreeXpBigWinReceived;
        public Action RegisterListeners;

        protected static readonly XLog.Logger Log = LogManager.Default.GetLogger(typeof(GraphicsSlotGame<T>).Name);

        /// <summary>
        /// Starts with three default components. The constructor appends the builder's components
        /// and then the caller's, and LoadScene appends SlotStateListener. This list order is the
        /// order of the Load, Subscribe and Initialize calls. The container also exposes filtered
        /// views: EnvironmentComponents, Features and ResourceComponents.
        /// </summary>
        protected readonly SlotComponentContainer _slotComponents = new SlotComponentContainer
        {
            new FooterSoundComponent(),
            new AutoSpinGoogleAnaliticsComponent(),
            new BetManagerComponent()
        };

        private readonly SlotStateListener _slotStateListener = new SlotStateListener();

        private SceneObject _slotSceneObject;
        public int ContestPanelWidth;
        /// <summary>
        /// Total bet captured when a spin request starts. OnExperienceMultiplierChanged adds
        /// experience based on this bet and not on whatever bet is current later.
        /// </summary>
        private double _currentBet;
        protected ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse _gameResp;
        protected SlotStateProvider _slotState;
        private ISocialService _socialService;
        private IKeyValueStorage _storage;

        /// <summary>
        /// Unsubscribe is reachable from both Deinitialize and Dispose. This flag makes components
        /// get Unsubscribe only after Subscribe ran, and only once per Subscribe.
        /// </summary>
        private bool _isComponentsSubscribed;

        public GraphicsSlotGame(GameInfo gameInfo, Game game, T reelsGame,
                                GameService gameService, GameSession gameSession, IRequestFacade requestFacade,
                                IHierarchicContentManager commonContentManager, CommonComponentsBuilder componentBuilder, IEventAggregator eventAggregator,
                                params SlotComponent[] components) : base(game, reelsGame)
        {
            _eventAggregator = eventAggregator;

            _gameInfo = gameInfo;
            _componentBuilder = componentBuilder;
            // The builder gets the aggregator before it produces parameters and components, so
            // anything it builds can already reach it.
            _componentBuilder.SetEventAggregator(_eventAggregator);
            _graphicsSlotParams = _componentBuilder.GetSlotParameters();
            _tickable = new TickableObject(game);

            _commonSlotContentManager = CompositeContentManager.Build(game, commonContentManager, "game");
            // The machine's package name comes from gameSubTypeId. Loads look in this package
            // first and then fall back to the shared "game" layer.
            _contentManager = CompositeContentManager.Build(game, _commonSlotContentManager, _graphicsSlotParams.ResourceConvention.GetMachinePackageName(_gameInfo.gameSubTypeId));
            _sceneBuilder = new SceneBuilder(Game, _contentManager);

            _gameService = gameService;
            _gameSession = gameSession;

            _requestFacade = requestFacade;

            _respConverter = new ResponseConverter(_componentBuilder.BuildResponseProviderFactory());

            // The reels game obtains each spin result from DoSpinRequestAsync. Dispose detaches
            // this handler again.
            ReelsGame.DoSpinRequestAsync += DoSpinRequestAsync;
            // This must come before FooterComponent and GetComponents are read, because both are
            // filled in by BuildComponents.
            _componentBuilder.BuildComponents(Game);

            _footerComponent = _componentBuilder.FooterComponent;

            foreach (SlotComponent component in _componentBuilder.GetComponents())
            {
                _slotComponents.Add(component);
            }

            // The params array may arrive as an explicit null, which adds no extra components.
            if (components != null)
                foreach (SlotComponent component in components)
                {
                    _slotComponents.Add(component);
                }


        }

        public IContentManager SlotContentManager
        {
            get { return _contentManager; }
        }

        public ILineModel LineModel
        {
            get { return _linesModel; }
        }

        public TickableObject Tickable
        {
            get { return _tickable; }
        }

        public SlotStateListener SlotStateListener
        {
            get { return _slotStateListener; }
        }

        /// <summary>
        /// Switches the footer into free-spins mode; ShowNormalMode switches it back.
        /// </summary>
        public bool SetFreeSpinMode
        {
            set
            {
                _footerComponent.SetFreeSpinsMode(true);
            }
        }

        public ResponseWrapper ResponseWrapper
        {
            get { return _responseWrapper; }
        }

        /// <summary>
        /// Must be called before LoadScene, because the ResponseWrapper created here is read during
        /// loading.
        /// </summary>
        public void SetParametrs(PluginFeatures pluginFeatures, ISocialService socialService, IKeyValueStorage storage)
        {
            _storage = storage;
            _socialService = socialService;
            _pluginFeatures = pluginFeatures;
            _responseWrapper = new ResponseWrapper(pluginFeatures);
        }

        public int AvailableLineCount
        {
            get
            {
                // GameFeatureManager is assigned in DoStartGameRequestAsync when a fresh start
                // request is made, so this is null before that point.
                return GameFeatureManager.MaxLinesCount;
            }
        }

        public void Handle(Slots.Common.Events.DosAvailabilityEvent message)
        {
            // Shows the footer's Dos button when the message reports availability and hides it
            // otherwise.
            if(message.IsDosAvailable)
                _footerComponent.ShowDosButton();
            else
                _footerComponent.HideDosButton();
        }

        public void FixFreeSpinIndicatorPosition(Vector2D offset)
        {
            _footerComponent.FixIndicatorPosition(offset);
        }

        /// <summary>
        /// The preloader stored here is the one LoadingStep and Deinitialize use, so this must be
        /// called before LoadScene.
        /// </summary>
        public override Preloader GetPreloader()
        {
            _preloader = new Preloader(Game, _contentManager);
            return _preloader;
        }

        /// <summary>
        /// Repeats the start-game call to find an unfinished bonus game. It returns null when the
        /// bonus is completed or when the call throws; exceptions are only logged. Otherwise it
        /// resumes at the next round: bonusLevel 2 gives StartRound 3. Lines and bet come from the
        /// current GameFeatureManager.
        /// </summary>
        public async Task<Plugin.MiniGame.StartParams> TryRestoreBonusGame()
        {
            try
            {
                // Uses CancellationToken.None, so the game's own cancellation does not stop these
                // retries.
                Slots.Common.Plugin.Model.StartGameResponse restoreResponse = await _requestFacade.CallAndRepeatWhileFails(
                () => _gameService.StartGameAsync(_gameInfo.gameTypeId, _gameInfo.gameSubTypeId), CancellationToken.None);

                if (restoreResponse.bonusGameCompleted)
                {
                    return null;
                }

                return new Plugin.MiniGame.StartParams
                {
                    IsRestored = true,
                    StartRound = restoreResponse.bonusLevel + 1,
                    LinesCount = GameFeatureManager.LinesCount,
                    Bet = GameFeatureManager.Feature
                };
            }
            catch (Exception ex)
            {
                Log.Error("Can't restore bonus game after MGAP", ex);
            }
            return null;
        }

        /// <summary>
        /// Each progress step is also a cancellation point. A cancelled token throws
        /// OperationCanceledException before the progress value is written.
        /// </summary>
        protected void LoadingStep(CancellationToken cancellationToken, int percent)
        {
            cancellationToken.ThrowIfCancellationRequested();
            _preloader.Progress = percent;
        }

        protected override async Task LoadScene(CancellationToken cancellationToken)
        {
            LoadingStep(cancellationToken, 5);

            // This gate lets the start request go out immediately, while its response is processed
            // only after the gate completes further down, once the scene and line model exist.
            TaskCompletionSource<object> source = new TaskCompletionSource<object>();

            // When the ResponseWrapper already holds a start response, this task completes at once
            // without any network call.
            Task<ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse> gameStartRequestTask = DoStartGameRequestAsync(source.Task, cancellationToken);

            _scene = new SceneObject(Game, _contentManager);

            // The sound scene resource is handed to the builder together with the root object
            // name, so sounds are part of the root subtree.
            var soundScene = _contentManager.Load<SceneResource>(_graphicsSlotParams.ResourceConvention.SoundSceneName);
            SceneObject root = _sceneBuilder.BuildSceneObject(_graphicsSlotParams.ResourceConvention.RootSceneObjectName, soundScene);
            _scene.AddChild(root);

            _slotState = new SlotStateProvider();

            // Bundles the game's shared services for the components. DoScatterGameRequestAsync is
            // passed in as the callback components use for scatter requests.
            _loadContext = new LoadContext(this, _gameSession, ReelsGame, _graphicsSlotParams,
                                           _responseWrapper,
                                           Game, _contentManager, _sceneBuilder, _scene,
                                           Tickable,
                                           DoScatterGameRequestAsync,
                                           _requestFacade, _gameService,
                                           _gameInfo, _pluginFeatures, root, _slotState, _socialService, _storage, CancellationTokenSource, _eventAggregator);
            // Must follow the LoadContext, because the environment is built from it. Subclasses
            // may override it to supply another environment.
            CreateMachineEnviroment();

            _slotComponents.Add(SlotStateListener);
            // Each component gets the environment before its Load, so Load can already use it.
            foreach (SlotComponent component in _slotComponents)
            {
                component.SetGameEnvironment(_gameEnviroment);
                component.Load(_loadContext);
            }

            _gameEnviroment.BehaviorDescriptionProvider = _graphicsSlotParams.BehaviorDescriptionProvider;

            LoadingStep(cancellationToken, 30);

            // The reels scene is built only after all components have loaded. The game's Size is
            // taken from this scene's model.
            _slotSceneObject = BuildSlotScene();
            _scene.AddChild(_slotSceneObject);
            Size = _slotSceneObject.Model.Size;

            LoadingStep(cancellationToken, 40);

            foreach (SlotComponent component in _slotComponents)
            {
                component.OnGameSceneLoaded(_slotSceneObject);
            }

            _gameEnviroment.ReelConfig = _graphicsSlotParams.CreateReelConfig(_scene);
            _gameEnviroment.IconEnumerator = _graphicsSlotParams.CreateIconEnumerator();

            LoadingStep(cancellationToken, 50);

            // The same line model is stored in the environment and in _linesModel, which
            // UpdateDrawableLines reads.
            _gameEnviroment.LineModel = _linesModel = _graphicsSlotParams.CreateLineModel(_scene, _contentManager);

            // Opens the gate. From here DoStartGameRequestAsync may build GameFeatureManager and
            // parse the response.
            source.SetResult(null);

            _gameResp = await gameStartRequestTask;

            LoadingStep(cancellationToken, 60);

            _scene.Initialize();

            LoadingStep(cancellationToken, 70);

            // The response is validated against the reels game's config before the ResponseWrapper
            // stores it.
            _graphicsSlotParams.ValidateStartGameResponse(_gameResp, ReelsGame.GameConfig);
            _responseWrapper.SetREStartGameResponse(_gameResp);

            foreach (EnvironmentComponent component in _slotComponents.EnvironmentComponents)
            {
                component.ProcessEnvironment(_gameEnviroment);
            }

            // Environment components are expected to have set LineRenderObject by now. The cast
            // throws if it holds another type.
            _linesSceneObject = (LinesSceneObject) _gameEnviroment.LineRenderObject;

            LoadingStep(cancellationToken, 80);

            AddChild(_scene);
            // Credits zero coins, so PointsChanged fires once with 0 as an initial notification.
            OnUpdateBalance(0);

            LoadingStep(cancellationToken, 90);
            // Subscribe looks up the state machine in the environment, so it must run after the
            // environment is processed.
            Subscribe();

            LoadingStep(cancellationToken, 95);
            // Subscribe ran first, so events that ReelsGame raises while starting are already
            // forwarded to the aggregator.
            StartGame(_gameResp);

            _gameEnviroment.BetManager = GameFeatureManager;

            // Components are initialized last, after BetManager is set.
            foreach (SlotComponent component in _slotComponents)
            {
                component.Initialize();
            }
        }

        /// <summary>
        /// Reads the start-game response only. Free spins that begin or end after loading do not
        /// change this result.
        /// </summary>
        public bool IsFreeSpinMode()
        {
            return _gameResp.CurrentFreeSpins != 0;
        }

        protected virtual void CreateMachineEnviroment()
        {
            _gameEnviroment = new MachineEnvironment(_loadContext, _respConverter);
        }

        private void StartGame(ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse gameResp)
        {
            ReelsGame.StartGame(_gameEnviroment, gameResp);
        }

        protected override void OnActiveChanged(IUpdateable component)
        {
            base.OnActiveChanged(component);
            // After the base class handles the change, the tickable object's Active flag is set to
            // the opposite of this game's Active flag.
            Tickable.Active = !Active;
        }

        private SceneObject BuildSlotScene()
        {
            var resource = _contentManager.Load<SceneResource>(_graphicsSlotParams.ResourceConvention.ReelsSceneName);
            SceneObject result = _sceneBuilder.BuildSceneObject(
                _graphicsSlotParams.ResourceConvention.RootSceneObjectName, resource);
            // The reels scene root always gets this fixed Id, whatever the object name given by
            // the resource convention.
            result.Id = "SlotSceneRootId";
            return result;
        }

        public override void Deinitialize()
        {
            // The whole teardown runs through ContextMarshaller on the Game. In order, components
            // unload with the same LoadContext they loaded with, then the preloader is released,
            // the base deinitializes, subscriptions are removed, and the machine content is
            // unloaded.
            ContextMarshaller.Marshal(Game, () =>
            {

                foreach (SlotComponent slotComponent in _slotComponents)
                {
                    slotComponent.Unload(_loadContext);
                }

                _preloader.Release();
                base.Deinitialize();
                Unsubscribe();

                if (_preloader != null)
                    _preloader.Active = false;

                if (_contentManager != null)
                    _contentManager.UnLoad();
            });
        }

        protected override void Dispose(bool disposing)
        {
            // Clearing the public events drops references to all subscribers.
            base.Dispose(disposing);

            if (disposing)
            {
                Spin = null;
                PointsChanged = null;
                RegisterListeners = null;
                ExtraWinGained = null;
                LevelChanged = null;
                FreeXpBigWinReceived = null;

                ReelsGame.DoSpinRequestAsync -= DoSpinRequestAsync;
                // Cancelling makes pending spin and scatter requests end with
                // OperationCanceledException, which those methods turn into a null result.
                CancellationTokenSource.Cancel();

                if (_gameEnviroment != null)
                    _gameEnviroment.WildActivator = null;

                _requestFacade = null;

                GameFeatureManager.DisposeIfNotNull();

                _componentBuilder.DisposeIfNotNull();

                _commonSlotContentManager.DisposeIfNotNull();
                _contentManager.DisposeIfNotNull();
                _linesSceneObject.DisposeIfNotNull();
                _tickable.DisposeIfNotNull();
                _scene.DisposeIfNotNull();
                _slotSceneObject.DisposeIfNotNull();
                _preloader.DisposeIfNotNull();

                // Unsubscribe can already have run in Deinitialize. The _isComponentsSubscribed
                // flag keeps components from being unsubscribed a second time.
                Unsubscribe();

                _slotComponents.Clear();
            }
        }

        /// <summary>
        /// Components subscribe first, then this instance registers as a listener and the
        /// RegisterListeners hook is invoked. Reels-game callbacks are then wired to the
        /// aggregator.
        /// </summary>
        private void Subscribe()
        {
            foreach (SlotComponent component in _slotComponents)
            {
                component.Subscribe();
            }
            _isComponentsSubscribed = true;

            _eventAggregator.AddListener(this);

            RegisterListeners.SafeInvoke();

#region ReelsGame
            // Each of these ReelsGame events is re-sent unchanged as an aggregator message, so
            // components only ever deal with the aggregator.
            ReelsGame.StartFreeSpins += start => _eventAggregator.SendMessage(start);
            ReelsGame.FreeSpinRecovery += recovery => _eventAggregator.SendMessage(recovery);
            ReelsGame.EndFreeSpins += end => _eventAggregator.SendMessage(end);
            ReelsGame.OnUpdateFreeSpinCount += updateCount => _eventAggregator.SendMessage(updateCount);
            ReelsGame.IsGiftFreeSpinsGained += check => _eventAggregator.SendMessage(check);

            ReelsGame.ReSpinStart += startReSpin => _eventAggregator.SendMessage(startReSpin);
            ReelsGame.ReSpinRecovery += reSpinRecovery => _eventAggregator.SendMessage(reSpinRecovery);
            ReelsGame.LastReSpin += lastReSpin => _eventAggregator.SendMessage(lastReSpin);
            ReelsGame.EndReSpin += endReSpin => _eventAggregator.SendMessage(endReSpin);

            // Spin request start and end become Accelerate and Decelerate messages.
            ReelsGame.StartMakeRequest += () => _eventAggregator.SendMessage<Accelerate>();
            ReelsGame.EndMakeRequest += () => _eventAggregator.SendMessage<Decelerate>(); ;

            // Auto-spin counts are wrapped in AutoSpinEvents messages.
            ReelsGame.AutoSpinsFinished += count => _eventAggregator.SendMessage(new AutoSpinEvents.End(count));
            ReelsGame.AutoSpin += count => _eventAggregator.SendMessage(new AutoSpinEvents.CountUpdate(count));

            // Balance updates go through the virtual SendWinMessage. The Win message it sends
            // comes back to Handle(Win), which credits the coins.
            ReelsGame.OnUpdateBalance += (count, freeSpinsAmount) => SendWinMessage(count, freeSpinsAmount);

            ReelsGame.OnScatterInResponse += () => _eventAggregator.SendMessage<ScatterInResult>();
            ReelsGame.OnFreeSpinInResponse += () => _eventAggregator.SendMessage<FreeSpinInResult>();
            ReelsGame.OnBonusInResponse += () => _eventAggregator.SendMessage<BonusInResult>();
            ReelsGame.OnReSpinInResponse += () => _eventAggregator.SendMessage<ReSpinInResult>();
            ReelsGame.OnSlotStop += () => _eventAggregator.SendMessage<Stop>();
            ReelsGame.ExperienceMultiplierChanged += OnExperienceMultiplierChanged;
#endregion
#region GameEnvironment
            // Some environments have no such state machine. When one exists, entering its Stop
            // state runs the feature components.
            GameStateMachine<SpinResponse> stop = _gameEnviroment.GetGameStateMachine<GameStateMachine<SpinResponse>>();
            if (stop != null)
                stop.Stop.Entered += OnGameStateMachineStop;
#endregion
            ReelsGame.EndSpin += OnFinishSpin;
            // StartMakeRequest now has a second handler next to the Accelerate message; it records
            // the bet and drives the experience indicator.
            ReelsGame.StartMakeRequest += OnMakeRequestStart;
            if (_footerComponent != null)
            {
                _footerComponent.DosButtonPressed += OnDOSButtonPressed;
            }
        }
        
        /// <summary>
        /// Can run more than once. Component unsubscription is guarded by the flag, and removing a
        /// named handler that is not attached has no effect in C#.
        /// </summary>
        protected void Unsubscribe()
        {
            if (_isComponentsSubscribed)
            {
                foreach (SlotComponent component in _slotComponents)
                {
                    component.Unsubscribe();
                }
                _isComponentsSubscribed = false;
            }

            _eventAggregator.RemoveListener(this);;

            // The environment is null when teardown happens before LoadScene created it.
            if (_gameEnviroment != null)
            {
                #region GameEnvironment
                GameStateMachine<SpinResponse> stop = _gameEnviroment.GetGameStateMachine<GameStateMachine<SpinResponse>>();
                if (stop != null)
                    stop.Stop.Entered -= OnGameStateMachineStop;
                #endregion
            }

            if (ReelsGame != null)
            {
                ReelsGame.EndSpin -= OnFinishSpin;
                ReelsGame.StartMakeRequest -= OnMakeRequestStart;
            }

            if (_footerComponent != null)
            {
                _footerComponent.DosButtonPressed -= OnDOSButtonPressed;
            }
        }

        /// <summary>
        /// A response already held by the ResponseWrapper is only converted. In that case no
        /// request is made, GameFeatureManager is not built and the session is not updated.
        /// </summary>
        protected async Task<ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse> DoStartGameRequestAsync(Task endLoad, CancellationToken cancellationToken)
        {
            if (_responseWrapper.GameResponse != null)
            {
                return _respConverter.Convert<Slots.Common.Plugin.Model.StartGameResponse, ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse>(_responseWrapper.GameResponse);
            }
            // The start call is issued before awaiting endLoad, so the network request overlaps
            // scene loading. Its result is returned only after loading opens the gate, and
            // failures are repeated by the request facade until the token is cancelled.
            Slots.Common.Plugin.Model.StartGameResponse resp = await _requestFacade.CallAndRepeatWhileFails(async () =>
            {
                var task = _gameService.StartGameAsync(_gameInfo.gameTypeId, _gameInfo.gameSubTypeId);
                await endLoad;
                return await task;
            }, cancellationToken);

            // The feature manager is built from the raw response and the session, and the
            // ResponseWrapper parses the response against it.
            GameFeatureManager = _componentBuilder.BuildFeatureManager(_gameInfo.gameSubTypeId, resp, _gameSession);
            _responseWrapper.ParseResponse(resp, GameFeatureManager);
            _gameSession.UpdateData(resp.userLevel, resp.userStatus);

            return _respConverter.Convert<Slots.Common.Plugin.Model.StartGameResponse, ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse>(resp);
        }

        /// <summary>
        /// Sends lines, bet id, feature value, game ids and the last cheat. It returns null on
        /// cancellation, for example after Dispose cancels the token, and the reels game then
        /// receives null.
        /// </summary>
        protected virtual async Task<SpinResponse> DoSpinRequestAsync()
        {
            try {
                SpinGameResponse response = await _requestFacade.CallAndRepeatWhileFails(() => _gameService.SpinAsync<SpinGameResponse>(
                                                                                    GameFeatureManager.LinesCount,
                                                                                    GameFeatureManager.BetId, GameFeatureManager.FeatureValue,
                                                                                    _gameInfo.gameTypeId, _gameInfo.gameSubTypeId, null, _gameEnviroment.CheatArea.LastCheat), CancellationTokenSource.Token);
                // Reset only after a successful response, so a pending cheat applies to exactly
                // one spin and survives retries.
                _gameEnviroment.CheatArea.LastCheat = ApiRequest.Cheat.None;
                _responseWrapper.ParseResponse(response, GameFeatureManager);
                return _respConverter.Convert<SpinGameResponse, ReelsEngine.BaseGame.ReelNetAPI.SpinResponse>(response);
            } catch (OperationCanceledException) {
                return null;
            }
        }

        /// <summary>
        /// selection defaults to 0, and the action is always BonusAction.Spin. It returns null on
        /// cancellation, like DoSpinRequestAsync.
        /// </summary>
        protected async Task<ScatterResponse> DoScatterGameRequestAsync(int selection = 0)
        {
            try {
                ScatterMiniGameMessage scatter = await _requestFacade.CallAndRepeatWhileFails(() => _gameService.BonusActionAsync<ScatterMiniGameMessage>(
                selection,
                GameFeatureManager.LinesCount,
                GameFeatureManager.BetId, GameFeatureManager.FeatureValue,
                _gameInfo.gameTypeId, _gameInfo.gameSubTypeId,
                Slots.Common.Plugin.Model.BonusAction.Spin), CancellationTokenSource.Token);
                return _respConverter.Convert<ScatterMiniGameMessage, ReelsEngine.BaseGame.ReelNetAPI.ScatterResponse>(scatter);
            }
            catch (OperationCanceledException) {
                return null;
            }
        }

        private void OnDOSButtonPressed()
        {
            // Sent asynchronously, so the button handler does not wait for listeners.
            _eventAggregator.SendMessageAsync<StartDOSEvent>();
        }

        /// <summary>
        /// While components run, this handler is detached, so a re-entry of the Stop state cannot
        /// start a second pass. It is reattached afterwards. The state machine is resumed only when
        /// no component asked to pause.
        /// </summary>
        private async void OnGameStateMachineStop()
        {
            var stateMachine = _gameEnviroment.GetGameStateMachine<GameStateMachine<SpinResponse>>();
            if (stateMachine != null)
                stateMachine.Stop.Entered -= OnGameStateMachineStop;

            bool pause = await RunComponentsOnSlotStopped();
            if (stateMachine != null)
                stateMachine.Stop.Entered += OnGameStateMachineStop;

            if (!pause)
            {
                // The state machine is looked up again here because an await lies between the two
                // lookups.
                GameStateMachine<SpinResponse> machine = _gameEnviroment.GetGameStateMachine<GameStateMachine<SpinResponse>>();
                if (machine != null)
                {
                    machine.Resume();
                }
            }
        }

        /// <summary>
        /// Runs feature components one by one and awaits each. It returns true, meaning pause, as
        /// soon as the communication manager forbids the next component or the game is inactive,
        /// and false after all have run. Example: with three features, if the second disables
        /// CanRunNextComponent, the third is skipped and the result is true.
        /// </summary>
        private async Task<bool> RunComponentsOnSlotStopped()
        {
            CommunicationComponentsManager.ClearMessages();

            foreach (IRunnerComponent component in _slotComponents.Features)
            {
                if (CommunicationComponentsManager.CanRunNextComponent)
                {
                    if (!Active)
                    {
                        return true;
                    }

                    // The reference taken around Run keeps the awaiter open while the component
                    // starts its work. The loop awaits it before going on to the next component.
                    var awaiter = new Awaiter<bool>();
                    awaiter.AddRef();
                    component.Run(awaiter);
                    awaiter.Release();
                    await awaiter;
                }
                else
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Holds a reference on the reels game's awaiter while components run, so the end of the
        /// spin waits for them. BetChanged is sent only if nothing paused and the ResponseWrapper
        /// reports that bets need updating.
        /// </summary>
        protected async void OnFinishSpin(Awaiter<bool> awaiter)
        {
            awaiter.AddRef();
            bool pause = await RunComponentsOnSlotStopped();

            if (!pause && _responseWrapper.IsNeedUpdateBets)
            {
                _eventAggregator.SendMessage(new BetChanged(GameFeatureManager.FeatureValue, GameFeatureManager.TotalFeatureValue));
            }
            awaiter.Release();
        }

        public void OnUpdateBalanceFromStage(long win)
        {
            // Overwrites the win of the Stop state's current response with the stage's amount,
            // then credits the same amount.
            GameStateMachine<SpinResponse> stateMachine = ReelsGame.GameEnvironment.GetGameStateMachine<GameStateMachine<SpinResponse>>();
            if (stateMachine != null)
            {
                ResponseState<SpinResponse> spinResultState = stateMachine.Stop;
                spinResultState.CurrentResponse.WinAmount = win;
            }
            OnUpdateBalance(win);
        }

        protected virtual void SendWinMessage(long count, double freeSpinsAmount)
        {
            _eventAggregator.SendMessage(new Win(count, freeSpinsAmount));
        }

        /// <summary>
        /// Every credit path ends here. Coins are added to the session, then PointsChanged carries
        /// the same amount.
        /// </summary>
        private void OnUpdateBalance(long win)
        {
            _gameSession.AddToCoinsFromSlot(win);
            PointsChanged.SafeInvoke(win);
        }

        /// <summary>
        /// The footer leaves free-spin (gift) mode.
        /// </summary>
        public void ShowNormalMode()
        {
            _footerComponent.SetFreeSpinsMode(false);
        }

        /// <summary>
        /// The round's reward is credited as a win from the stage.
        /// </summary>
        public void OnReceiveShowNormalData(SlotEndRoundParams parameters)
        {
            OnUpdateBalanceFromStage(parameters.rewardAmount);
        }

        public void SetFreeSpinsFromBonus(int countFreeSpins)
        {
            // Hands the count to the reels game as its free-spin count.
            ReelsGame.SetCountFreeSpins(countFreeSpins);
        }

        /// <summary>
        /// Records this spin's total bet for OnExperienceMultiplierChanged. The experience
        /// indicator is not animated during re-spins.
        /// </summary>
        protected void OnMakeRequestStart()
        {
            _currentBet = GameFeatureManager.TotalFeatureValue;

            if(_responseWrapper.CurrentSpinsState != SpinsState.ReSpins)
                _gameSession.ExperienceController.AnimateIndicator();
        }

        /// <summary>
        /// Adds experience for the bet recorded at request start and the new multiplier, except
        /// during re-spins.
        /// </summary>
        private void OnExperienceMultiplierChanged(double value)
        {
            if(_responseWrapper.CurrentSpinsState != SpinsState.ReSpins)
                _gameSession.ExperienceController.Add(_currentBet, value);
        }

        public override void Update(GameTime time)
        {
            // While inactive, nothing of the base update runs.
            if (Active)
            {
                base.Update(time);
            }
        }

        /// <summary>
        /// Order per frame: game logic, base update, reels game, then the one-time start notice on
        /// the first active frame.
        /// </summary>
        protected override void UpdateSelf(GameTime time)
        {
            if (Active)
            {
                if (_gameEnviroment.GameLogic != null)
                    _gameEnviroment.GameLogic.Update(time);

                base.UpdateSelf(time);
                ReelsGame.Update(time);
                if (!_sceneAppeared)
                {
                    _sceneAppeared = true;
                    NotifyEnvironmentComponents();
                }
            }
        }

        private void UpdateDrawableLines(byte alpha = 255)
        {
            for (int i = 0; i < GameFeatureManager.LinesCount && i < _linesModel.LineCount; i++)
            {
                ColoringLine lineBets = _linesModel.GetLine(i);
                lineBets.Color = new Color(lineBets.Color.R, lineBets.Color.G, lineBets.Color.B, alpha);
                _linesSceneObject.DrawableLines.Add(lineBets);
            }
        }

        /// <summary>
        /// Drawn lines are always cleared first and rebuilt only when Draw is set, so a message
        /// with Draw false simply hides them.
        /// </summary>
        public void Handle(LinesChanged message)
        {
            _linesSceneObject.DrawableLines.Clear();
            if(message.Draw)
                UpdateDrawableLines();
        }

        public void Handle(Win message)
        {
            // Only Count is credited; freeSpinsAmount is not read here.
            OnUpdateBalance(message.Count);
        }

        /// <summary>
        /// Re-announces bet and line count. Because Draw is false, the LinesChanged message also
        /// clears the drawn lines.
        /// </summary>
        public void GiftSpinStarted()
        {
            _eventAggregator.SendMessage(new BetChanged(GameFeatureManager.FeatureValue, GameFeatureManager.TotalFeatureValue));
            _eventAggregator.SendMessage(new LinesChanged(GameFeatureManager.LinesCount, GameFeatureManager.TotalFeatureValue){Draw = false});
        }

        public SceneObject GetFreeSpinsBackground()
        {
            // Breadth-first search of the scene for the object named by the slot background
            // convention.
            return _scene.BFSearch<SceneObject>(NameConvention.Slot.BgObject);
        }

        public SceneObject GetRespinSoundHolder()
        {
            // Breadth-first search of the scene for the object named "respin_sound".
            return _scene.BFSearch<SceneObject>("respin_sound");
        }

        public void FreeSpinsEnded()
        {
            // Re-announces the current bet so listeners can refresh it after free spins end.
            _eventAggregator.SendMessage(new BetChanged(GameFeatureManager.FeatureValue, GameFeatureManager.TotalFeatureValue));
        }

        /// <summary>
        /// Called exactly once, from the first active UpdateSelf.
        /// </summary>
        private void NotifyEnvironmentComponents()
        {
            foreach (EnvironmentComponent component in _slotComponents.EnvironmentComponents)
            {
                component.OnSlotStarted();
            }
        }

        public void DeinitializeComponents()
        {
            // Calls Deinitialize on every component, including the defaults and SlotStateListener.
            foreach (SlotComponent component in _slotComponents)
            {
                component.Deinitialize();
            }
        }

        public void DeinitializeResourceComponents()
        {
            // Only the container's ResourceComponents are affected; other components are not
            // touched.
            foreach (ResourceSlotComponent component in _slotComponents.ResourceComponents)
            {
                component.DeinitializeResources();
            }
        }

        public void InitializeResourceComponents()
        {
            // The counterpart of DeinitializeResourceComponents, over the same ResourceComponents
            // view.
            foreach (ResourceSlotComponent component in _slotComponents.ResourceComponents)
            {
                component.InitializeResources();
            }
        }
    }
}
