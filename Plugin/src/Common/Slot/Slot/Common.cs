/*
 * Bundles the services a slot plugin needs at load time and defines components that drive spins,
 * spin sounds and the free-spin start popup. A LoadContext is handed to each component's Load,
 * where NewGameStateMachineComponent copies out its dependencies and builds a GameStateMachine,
 * passing itself as the spin requestor. Its fields are filled in stages: the response converter in
 * ProcessEnvironment, the services in Load, and the cheat area and bet manager in Initialize.
 * OnSlotStarted and DoRequest use fields from all three stages, so they must not run before all
 * three. The sound component rotates among several start-spin sounds on manual spins.
 */
namespace Plugin.Common.Slot.Slot {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using XLog;

    using Evtero;
    using Evtero.Content;
    using Evtero.Scene;
    using Evtero.SceneV2;

    using ReelsEngine;
    using ReelsEngine.BaseGame;
    using ReelsEngine.BaseGame.GameStateMachine;
    using ReelsEngine.BaseGame.ReelNetAPI;

    using Slots.Common;
    using Slots.Common.Authentication.SocialNetwork;
    using Slots.Common.DeviceInfo;
    using Slots.Common.Network.ApiRequests;
    using Slots.Common.Plugin;
    using Slots.Common.Plugin.Model;

    using Plugin.Common.Slot.Common.Infra;
    using Plugin.Common.Slot.EnvironmentComponents;
    using Plugin.VideoSlot;

    using NameConvention = Plugin.Common.NameConventions.NameConvention;

    /// <summary>
    /// Immutable-by-reference bundle of load dependencies, except GameScene, GameEnvironment and
    /// ReelsGame, which are writable fields. The constructor never assigns GameEnvironment, so it
    /// stays null until some caller sets it; NewGameStateMachineComponent.Load reads it.
    /// </summary>
    public class LoadContext {
        /// <summary>
        /// Takes an integer selection and returns the scatter outcome asynchronously.
        /// </summary>
        public delegate Task<ScatterResponse> ScatterGameRequestAsync(int selection);
 
        public SceneObject GameScene;
        public MachineEnvironment GameEnvironment;
        public readonly GameSession GameSession;
        public BaseReelsGame ReelsGame;

        public readonly IGraphicsSlotParams SlotParams;
        public readonly ResponseWrapper ResponseWrapper;

        public readonly Game Game;
        public readonly IContentManager ContentManager;
        public readonly SceneBuilder SceneBuilder;
        public readonly SceneObject Scene;
        public readonly ScatterGameRequestAsync DoScatterRequestAsync;
        public readonly IRequestFacade RequestFacade;
        public readonly GameService GameService;
        public readonly GameInfo GameInfo;
        public readonly PluginFeatures PluginFeatures;
        public readonly CancellationTokenSource CancellationTokenSource;
        public readonly TickableObject Tickable;
        public readonly SceneObject SoundsScene;
        public readonly SlotStateProvider SlotState;
        public readonly ISocialService SocialService;
        public readonly IKeyValueStorage Storage;
        public readonly IEventAggregator EventAggregator;

        public LoadContext(
            SceneObject gameScene,
            GameSession gameSession,
            BaseReelsGame reelsGame,

            IGraphicsSlotParams slotParams,
            ResponseWrapper responseWrapper,

            Game game,
            IContentManager contentManager,
            SceneBuilder sceneBuilder,

            SceneObject scene,
            TickableObject tickable,
            ScatterGameRequestAsync doScatterRequestAsync,

            IRequestFacade requestFacade,
            GameService gameService,
            GameInfo gameInfo,

            PluginFeatures pluginFeatures,

            SceneObject soundsScene,
            SlotStateProvider slotState,
            ISocialService socialService,
            IKeyValueStorage storage,
            CancellationTokenSource cancellationTokenSource,
            IEventAggregator eventAggregator
            ) {

            // Every argument is null-checked except slotState, socialService and storage, so
            // SlotState, SocialService and Storage may be null and readers must allow for that.
            if (gameScene == null) {
                throw new ArgumentNullException("gameScene");
            }

            if (gameSession == null) {
                throw new ArgumentNullException("gameSession");
            }

            if (reelsGame == null) {
                throw new ArgumentNullException("reelsGame");
            }

            if (slotParams == null) {
                throw new ArgumentNullException("slotParams");
            }

            if (responseWrapper == null) {
                throw new ArgumentNullException("responseWrapper");
            }

            if (game == null) {
                throw new ArgumentNullException("game");
            }

            if (contentManager == null) {
                throw new ArgumentNullException("contentManager");
            }

            if (sceneBuilder == null) {
                throw new ArgumentNullException("sceneBuilder");
            }

            if (scene == null) {
                throw new ArgumentNullException("scene");
            }

            if (doScatterRequestAsync == null) {
                throw new ArgumentNullException("doScatterRequestAsync");
            }

            if (requestFacade == null) {
                throw new ArgumentNullException("requestFacade");
            }

            if (gameService == null) {
                throw new ArgumentNullException("gameService");
            }

            if (gameInfo == null) {
                throw new ArgumentNullException("gameInfo");
            }

            if (pluginFeatures == null) {
                throw new ArgumentNullException("pluginFeatures");
            }

            if (cancellationTokenSource == null) {
                throw new ArgumentNullException("cancellationTokenSource");
            }

            if (tickable == null) {
                throw new ArgumentNullException("tickable");
            }

            if (soundsScene == null) {
                throw new ArgumentNullException("soundsScene");
            }

            if (eventAggregator == null) {
                throw new ArgumentNullException("eventAggregator");
            }

            // Assignments happen only after all checks pass, so a failing argument leaves no
            // half-built context.
            GameScene = gameScene;
            GameSession = gameSession;
            ReelsGame = reelsGame;
            SlotParams = slotParams;
            ResponseWrapper = responseWrapper;
            Game = game;
            ContentManager = contentManager;
            SceneBuilder = sceneBuilder;
            Scene = scene;
            DoScatterRequestAsync = doScatterRequestAsync;
            RequestFacade = requestFacade;
            GameService = gameService;
            GameInfo = gameInfo;
            PluginFeatures = pluginFeatures;
            CancellationTokenSource = cancellationTokenSource;
            Tickable = tickable;
            SoundsScene = soundsScene;
            SlotState = slotState;
            SocialService = socialService;
            Storage = storage;
            EventAggregator = eventAggregator;
        }
    }

    /// <summary>
    /// Owns the GameStateMachine for a slot and answers its spin requests by calling the game
    /// service. It also listens for line-count changes.
    /// </summary>
    class NewGameStateMachineComponent : 
        BaseGameLogicComponent,
        ISpinRequestor<SpinResponse>,
        IListener<Events.BetEvents.LinesChanged> {

        protected Game _game;
        protected ResponseConverter _respConverter;
        protected IRequestFacade _requestFacade;
        protected GameService _gameService;
        protected GameFeatureManager _gameFeatureManager;
        protected GameInfo _gameInfo;
        protected AbstractCheatArea _cheatArea;
        protected CancellationTokenSource _cancellationTokenSource;
        protected GameStateMachine<SpinResponse> _gameStateMachine;
        protected ResponseWrapper _responseWrapper;
        /// <summary>
        /// Set through an `as` cast in Load, so it is null when the context's game is not a
        /// NewReelsGame; Handle checks for that.
        /// </summary>
        private NewReelsGame _reelsGame;
        protected ReelsEngine.BaseGame.GameEnvironment _gameEnvironment;
        protected SlotStateProvider _slotState;

        #region IGameLogicComponent implementation
        /// <summary>
        /// Removes the event listener registered in ProcessEnvironment, so line-change events stop
        /// reaching a disposed component.
        /// </summary>
        public override void Dispose() {
            base.Dispose();
            MachineEnvironment.EventAggregator.RemoveListener(this);
        }

        /// <summary>
        /// Registers for LinesChanged here, which is why Dispose must remove the same listener.
        /// </summary>
        public override void ProcessEnvironment(MachineEnvironment environment) {
            _respConverter = environment.ResponseConverter;
            MachineEnvironment.EventAggregator.AddListener(this);
        }

        /// <summary>
        /// Copies dependencies from the context and then builds the state machine. GameEnvironment
        /// must already be set on the context, because CreateGameStateMachine writes to it.
        /// </summary>
        public override void Load(LoadContext context) {
            base.Load(context);
            _reelsGame = context.ReelsGame as NewReelsGame;
            _game = context.Game;

            _requestFacade = context.RequestFacade;
            _gameService = context.GameService;
            _gameInfo = context.GameInfo;
            _cancellationTokenSource = context.CancellationTokenSource;
            _responseWrapper = context.ResponseWrapper;
            _gameEnvironment = context.GameEnvironment;
            _slotState = context.SlotState;
            CreateGameStateMachine();
        }

        /// <summary>
        /// Overridable. It passes this component as the requestor and publishes the machine on the
        /// game environment so other code can reach it there.
        /// </summary>
        protected virtual void CreateGameStateMachine() {
            _gameStateMachine = new GameStateMachine<SpinResponse>(_game, _framePulse, this);
            _gameEnvironment.AbstractGameStateMachine = _gameStateMachine;
        }

        /// <summary>
        /// The cheat area and bet manager are read here, not in Load, so DoRequest depends on
        /// Initialize having run.
        /// </summary>
        public override void Initialize() {
            base.Initialize();
            _cheatArea = MachineEnvironment.CheatArea;
            _gameFeatureManager = MachineEnvironment.BetManager;
        }

        public override void OnSlotStarted() {
            base.OnSlotStarted();
            // Converts the start-game response kept in the response wrapper into the engine's
            // StartGameResponse shape, whose SpinResponse seeds the machine.
            var startGameResponse = _respConverter.Convert<Slots.Common.Plugin.Model.StartGameResponse, ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse>(_responseWrapper.GameResponse);
            // The state provider is given the machine before DoStart, so state queries made during
            // start already see it.
            _slotState.SetStateMachine(_gameStateMachine);
            _gameStateMachine.DoStart(startGameResponse.SpinResponse);
        }

        /// <summary>
        /// Sends a spin with the current lines, bet id, feature value, game type and subtype, and
        /// any pending cheat. CallAndRepeatWhileFails repeats the call under the shared
        /// cancellation token.
        /// </summary>
        public virtual async Task<SpinResponse> DoRequest() {
            try {
                var gameResponse = await _requestFacade.CallAndRepeatWhileFails(
                    () => _gameService.SpinAsync<SpinGameResponse>(
                        _gameFeatureManager.LinesCount,
                        _gameFeatureManager.BetId,
                        _gameFeatureManager.FeatureValue,
                        _gameInfo.gameTypeId,
                        _gameInfo.gameSubTypeId,
                        null,
                        _cheatArea.LastCheat),
                        _cancellationTokenSource.Token);
                // The cheat is cleared only after a successful response, so a chosen cheat applies
                // to exactly one completed spin.
                _cheatArea.LastCheat = ApiRequest.Cheat.None;

                // The wrapper parses the raw response with the bet manager before conversion, so
                // its state is current when the converted SpinResponse reaches the machine.
                _responseWrapper.ParseResponse(gameResponse, _gameFeatureManager);

                return _respConverter.Convert<SpinGameResponse, SpinResponse>(gameResponse);
            } catch (OperationCanceledException) {
                return null;
            }
        }

        /// <summary>
        /// A change in line count stops the reels, but only when the game is a NewReelsGame.
        /// </summary>
        public void Handle(Events.BetEvents.LinesChanged message) {
            if (_reelsGame != null) {
                _reelsGame.DoStop();
            }
        }
        #endregion
    }

    /// <summary>
    /// Builds a reel sound model with several start-spin background sounds and advances to the next
    /// one whenever a manual spin request begins.
    /// </summary>
    class NReelSpinSoundComponent : SoundsComponents.SpinSoundModelsComponent {
        private readonly int _regularSoundsCount;
        private NSoundsReelSoundModel _soundModel;

        public NReelSpinSoundComponent(int soundsCount) {
            _regularSoundsCount = soundsCount;
        }

        /// <summary>
        /// Autospins and free spins keep the current sound; only other spins rotate it.
        /// </summary>
        private void MakeRequestOnEntering() {
            if (!MachineEnvironment.SlotState.IsAutospins && !MachineEnvironment.SlotState.IsFreespins) {
                _soundModel.SwitchSound();
            }
        }

        protected override IReelSoundModel CreateRegularSoundModel(
            BaseSoundSceneObject reelStop,
            BaseSoundSceneObject slotStart,
            BaseSoundSceneObject win,
            BaseSoundSceneObject[] anticipatorsSound,
            BaseSoundSceneObject speedUp) {
            // Looks up one sound per index by the name ReelSpinBG plus an index suffix. For
            // example, a count of 3 searches ReelSpinBG_0, ReelSpinBG_1 and ReelSpinBG_2 in the
            // sounds scene and takes the first BaseSoundSceneObject under each.
            var sounds = new List<BaseSoundSceneObject>();
            for (int i = 0; i < _regularSoundsCount; i++) {
                var sound = MachineEnvironment.SoundsScene.BFSearch<SceneObject>(NameConvention.Sounds.ReelSpinBG + "_" + i).FindByType<BaseSoundSceneObject>().First();
                if (sound != null) {
                    sounds.Add(sound);
                }
            }
            // The first collected sound doubles as the base default start sound, so at least one
            // sound must be found.
            _soundModel = new NSoundsReelSoundModel(reelStop, sounds, win, anticipatorsSound, speedUp, sounds.First());
            return _soundModel;
        }

        /// <summary>
        /// Subscribe and Unsubscribe must be paired on the same MakeRequest state, or the handler
        /// stays attached.
        /// </summary>
        public override void Subscribe() {
            GameStateMachine.MakeRequest.Entering += MakeRequestOnEntering;
        }

        public override void Unsubscribe() {
            GameStateMachine.MakeRequest.Entering -= MakeRequestOnEntering;
        }
    }

    /// <summary>
    /// A reel sound model whose start-spin sound is chosen by a rotating index into a fixed list.
    /// </summary>
    internal class NSoundsReelSoundModel : DefaultReelSoundModel {
        private readonly BaseSoundSceneObject[] _startSpin;
        /// <summary>
        /// Starts at 0, so the first list entry plays until the first switch.
        /// </summary>
        private int _index;

        public NSoundsReelSoundModel(BaseSoundSceneObject stopReel, IEnumerable<BaseSoundSceneObject> startSpin, BaseSoundSceneObject win, IList<BaseSoundSceneObject> anticipators, BaseSoundSceneObject speedUp, BaseSoundSceneObject defaultStart)
            : base(stopReel, defaultStart, win, anticipators, speedUp) {
            _startSpin = startSpin.ToArray();
        }

        /// <summary>
        /// An index outside the list falls back to the default start sound given to the base
        /// constructor.
        /// </summary>
        public override BaseSoundSceneObject GetStartSpinSound() {
            return _index < 0 || _index >= _startSpin.Length ? base.GetStartSpinSound() : _startSpin[_index];
        }

        /// <summary>
        /// Stops the sound that is current before moving on, then wraps the index. With three
        /// sounds the index goes 0, 1, 2, 0.
        /// </summary>
        public void SwitchSound() {
            GetStartSpinSound().Stop();
            _index = (_index + 1) % _startSpin.Length;
        }
    }

    /// <summary>
    /// Same request flow as the parent, but sends the bet multiplier in the feature slot and places
    /// the multiplier id and feature value in a MultiplierData object.
    /// </summary>
    class MultiplierStateMachineComponent : NewGameStateMachineComponent {
        public override async Task<SpinResponse> DoRequest() {
            try {
                var gameResponse = await _requestFacade.CallAndRepeatWhileFails(
                    () => _gameService.SpinAsync<SpinGameResponse>(
                        _gameFeatureManager.LinesCount,
                        _gameFeatureManager.BetId,
                        _gameFeatureManager.Multiplier,
                        _gameInfo.gameTypeId,
                        _gameInfo.gameSubTypeId,
                        new MultiplierData {
                            betMultiplierId = _gameFeatureManager.BetMultiplierId,
                            betMultiplierValue = _gameFeatureManager.FeatureValue,
                        },
                        _cheatArea.LastCheat),
                        _cancellationTokenSource.Token);
                // As in the parent, the cheat is cleared only once a response arrives.
                _cheatArea.LastCheat = ApiRequest.Cheat.None;
                _responseWrapper.ParseResponse(gameResponse, _gameFeatureManager);

                return _respConverter.Convert<SpinGameResponse, SpinResponse>(gameResponse);
            } catch (OperationCanceledException) {
                return null;
            }
        }
    }

    /// <summary>
    /// Suppresses the free-spin start popup when the spins being started are not all newly awarded,
    /// and resumes the state machine directly.
    /// </summary>
    class NoAdditionalPopupEventSenderComponent : SlotEventSenders.PopupEventSenderComponent {
        protected override void OnStartFreeSpinPopup(SpinResponse current, SpinResponse previous) {
            // Skips the popup when new plus gifted spins are fewer than the current total. For
            // example, quantity 5, gifts 0 and current 10 resumes, since 5 is below 10. It also
            // skips when there are no gifts and quantity is at most the current total while the
            // previous response already had non-gift free spins left. Any other case shows the
            // popup through the base class.
            var quantity = CalculateFreeSpinsQuantity(current, previous);
            if (
                quantity + current.giftFreeSpins < current.CurrentFreeSpins 
                || current.giftFreeSpins == 0 && quantity <= current.CurrentFreeSpins && previous != null && previous.CurrentFreeSpins > 0 && !previous.FreeSpins.IsGift) {
                _gameStateMachine.Resume();
            } else {
                base.OnStartFreeSpinPopup(current, previous);
            }
        }
    }
}
