/*
 * Runs one video slot session: it builds the slot, footer, sounds and scene, applies the server's
 * start-game state, and drives play through a state machine of Idle, Spin, AutoSpin and FreeSpin.
 * A spin switches state and sends a server request. The response waits in m_pendingResponse until
 * OnUpdate, on a later frame, stops the reels with it. OnSlotStopped pays out and raises events,
 * and the slot's Idle event queues a return to Idle. CreateAsync must finish before Start, and
 * Destroy saves the last bet per sub-game before tearing everything down.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ValvoRix.Infrastructure;
using Evtero;
using Evtero.Actions;
using Evtero.AudioPlayers;
using Evtero.Content;
using Evtero.Events;
using Evtero.Input;
using Evtero.Scene;
using Evtero.SceneV2;
using Evtero.SceneV2.Resource;
using Evtero.SceneV2.Widgets;
using Evtero.States;
using Plugin.Common;
using Plugin.Common.Slot;
using Plugin.Common.VideoSlot;
using Plugin.Loading;
using Plugin.MiniGame;
using Plugin.Windows.Plugins.Plugin;
using ReelsEngine;
using Slots.Common;
using Slots.Common.Analytics;
using Slots.Common.Authentication.SocialNetwork;
using Slots.Common.Events;
using Slots.Common.DeviceInfo;
using Slots.Common.Network;
using Slots.Common.Network.ApiRequests;
using Slots.Common.Navigation;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;
using Slots.Common.Utils;
using XLog;
using EventArgs = System.EventArgs;
using String = System.String;
using Thread = System.Threading.Thread;
using Slots.Common.Lobby.Model.Games;
using Slots.Flash;

namespace Plugin.VideoSlot
{
	public class VideoSlotPlugin : ISlotPlugin, IPlugin,
        INavigationBackSupport , IDisplayable, IDisposableExt,
        IListener<Plugin.Common.Slot.Events.AutoSpinEvents.Start>,
        IListener<DosAvailabilityEvent>,
        IListener<Plugin.Common.Slot.Events.BetEvents.BetAndLinesChanged>
	{
        /// <summary>
        /// Forgets every remembered bet, so the next Init of any sub-game starts from the bet
        /// manager's own defaults instead of restoring lines and bet.
        /// </summary>
        public static void ResetLineBet()
        {
            sm_lastBet.Clear();
        }

        /// <summary>
        /// Sets the shared layout values that Create, ShowPopup and the iPad checks read later.
        /// Call it before CreateAsync, because the slot container size and the popup offsets are
        /// computed from Utils.CoordinateSystem at that time.
        /// </summary>
        public static void SetCoordinateSystem(Rectangle coordinateSystem, bool isIpad, bool needFixPosition)
        {
            Utils.CoordinateSystem = coordinateSystem;
            Utils.IsIPad = isIpad;
            Utils.NeedFixPosition = needFixPosition;
        }

		/// <summary>
		/// Lines and bet of a sub-game, saved by Destroy and restored by Init on the next visit to
		/// the same sub-game.
		/// </summary>
		struct LastBet
		{
			public int linesCount;
			public int betValue;
		}

		/// <summary>
		/// Decides what a press of the spin button does in OnSpinPressed. Spin starts a paid spin,
		/// SpinFreeSpin continues free spins by re-entering Idle, Stop forces the running spin to
		/// stop, and Undefined ignores presses until a state is set again.
		/// </summary>
		private enum SpinButtonState
		{
			Spin,
			SpinFreeSpin,
			Stop,
			Undefined,
		}

        /// <summary>
        /// Installed in m_scene.EventFilters while a popup or the free-spins intro is shown. It
        /// forwards each event it sees to the popup's scene and returns true.
        /// </summary>
        protected class PopupEventFilter : IEventFilter
        {
            private readonly SceneObject m_popupScene;

            public PopupEventFilter(SceneObject popupScene)
            {
                m_popupScene = popupScene;
            }

            public bool FilterEvent(IEventListener listener, Event e)
            {
                m_popupScene.SendEvent(e);
                return true;
            }
        }


        /// <summary>
        /// Set by Pause. OnPulsate skips slot and plugin updates while it is true, and ShowPopup
        /// defers popups instead of showing them.
        /// </summary>
        private bool m_isPaused;

	    protected bool IsPaused
	    {
            get { return m_isPaused; }
	    }

        public SceneObject Scene
        {
            get { return m_scene; }
        }

        public SceneObject LoadingScene
        {
            get
            {
                if (m_loadingScreen == null)
                {
                    return null;
                }
                return m_loadingScreen.Scene;
            }
        }

        /// <summary>
        /// Fixed at 1 for every instance. It is sent with every start, spin and bonus-restore
        /// request together with m_subGameId.
        /// </summary>
        public int GameId
        {
            get { return 1; }
        }

        public int SubGameId
        {
            get { return m_subGameId; }
        }

        public GameFeatureManager GameFeatureManager { get; private set; }

	    /// <summary>
	    /// Counts nested pause requests. Each Pause(true) that arrives while already paused adds an
	    /// entry, and each later Pause(false) removes one instead of unpausing. For example, pause,
	    /// pause, unpause leaves the game paused, and only the second unpause resumes it.
	    /// </summary>
	    private Queue<bool> m_pausedQueue = new Queue<bool>();

	    private bool _isSpinning;
        /// <summary>
        /// When false, Idle does not move on to ordinary (non-gift) free spins by itself.
        /// </summary>
        protected bool _canChangeStateToFreeSpin = true; 

	    private SpinButtonState m_spinButtonState = SpinButtonState.Spin;
		/// <summary>
		/// User id for which sm_lastBet was filled. Init clears the static dictionary when a
		/// different user starts a game, so one user's bets never carry over to another.
		/// </summary>
		private static long sm_lastBetUserDbId;
		/// <summary>
		/// Static, so remembered bets survive the plugin instance and are shared by every instance
		/// in the process. Keyed by sub-game id.
		/// </summary>
		private static readonly Dictionary<int, LastBet> sm_lastBet = new Dictionary<int, LastBet>();

        protected static readonly XLog.Logger Log = LogManager.Default.GetLogger(typeof(VideoSlotPlugin).Name);

        private bool m_isDisposed;
        protected readonly int m_subGameId;
        protected readonly GameService _gameService;
        private readonly UserSettings _userSettings;
        protected readonly GameSession _gameSession;
        /// <summary>
        /// Current state. It changes only in SwitchToState, apart from one direct assignment in
        /// FinishAutoSpins.
        /// </summary>
        private VideoSlotPluginState m_VideoSlotPluginState;
        /// <summary>
        /// State to enter on the next OnUpdate, once _canSwitchToState allows it. None means
        /// nothing is queued.
        /// </summary>
        private VideoSlotPluginState m_PendingVideoSlotPluginState;
        private IContentManager m_commonContentManager;
        protected IContentManager m_contentManager;
        protected LoadingScreen m_loadingScreen;
        protected SceneObject m_scene;
        protected Slot m_slot;
        protected Footer m_footer;
        protected SoundManager m_soundManager;
        private bool m_controlsEnabled;
        /// <summary>
        /// Cheat value sent with the next spin request. It is set by OnReelTouched and reset to
        /// None once a spin response arrives.
        /// </summary>
        protected ApiRequest.Cheat m_cheatOnNextSpin;
        /// <summary>
        /// Result of the latest spin, first taken from the start-game response and then replaced in
        /// StopSpin. Most free-spin and sound decisions read it.
        /// </summary>
        protected SpinResult m_spinResult;
        protected RateStatus m_currentRateStatus;
        private ExtraWinType _extraWinType;
        protected bool dic;
        protected SlotsGame m_game;
        protected int? m_restoreMiniGameFromRound;
        private bool m_firstStart;
        private TickableObject _tickable;
        protected SceneObject m_container;
        private SceneObject m_dimSprite;
        /// <summary>
        /// One shared instance, overwritten by every GetFreeSpinsDescr call, so a returned
        /// descriptor is only valid until the next call.
        /// </summary>
        protected FreeSpinsDescr m_freeSpinsDescrReusable;
        private IBonusAction m_bonusAction;
        /// <summary>
        /// Position in m_slot.AnticipationSounds for the next anticipating reel. Reset to 0 by
        /// StopSpin, so each spin plays the list from the start.
        /// </summary>
        private int m_anticipationSoundIndex;
        protected StreamingPlayer m_freeSpinsSound;
        protected StreamingPlayer _freeSpinsLoopingSong;
        /// <summary>
        /// Number of free spins shown in the intro popup. StopSpin updates it only when a spin adds
        /// more than one free spin.
        /// </summary>
        private double m_freeSpinsQuantity;
        private bool m_saveBgColorOnGiftSpins;
        protected PluginFeatures _pluginFeatures;
        private PopupEventFilter m_eventFilter;
        protected bool m_isPopupVisible;
        private CancellationTokenSource _cancellationTokenSource;
        protected IRequestFacade _requestFacade;
        protected ISocialService _socialService;
        protected IEventAggregator _eventAggregator;
        protected SceneObject ContestSceneObject;
        protected SceneObject SlotContainer;
        protected SceneObject m_freeSpinsIntroPopupScene;
        /// <summary>
        /// Popup requested while paused. The unpause branch of Pause shows it, and ShowPopup clears
        /// it once a popup is actually shown.
        /// </summary>
        private Popup m_delayedPopup;
        protected float _offsetStartFreeSpinsPopup;
        /// <summary>
        /// Set when an extra win (big, mega, five of a kind) was raised in OnSlotStopped. Winning
        /// lines are then held back and shown only when the game is unpaused.
        /// </summary>
        private bool _isWinLinesAfterPopup;
        private Plugin.Common.Slot.Footer.AutoSpin.AutoSpinPanelController _autoSpinController;
        private Plugin.Common.Slot.AutoSpinGoogleAnaliticsComponent _analiticsComponent;
        /// <summary>
        /// Auto spins still to run. OnLeaveState(AutoSpin) decrements it, and reaching 0 ends auto
        /// spins.
        /// </summary>
        private long _autoSpinsCount;
        /// <summary>
        /// Auto spins parked by PauseAutoSpins while free spins run; ResumeAutoSpins moves them
        /// back into _autoSpinsCount.
        /// </summary>
        private long _autoSpinsLeftCount;

		
		public event EventHandler<MiniGameEventArgs> StartBonusGameRequest;
		public event EventHandler<CloseRequestEventArgs> CloseRequest;
		public event EventHandler<CountChangedEventArgs> PointsChanged;
		public event EventHandler<CountChangedEventArgs> ExperienceChanged;
        public event EventHandler<CountChangedEventArgs> ExperienceMultiplierChanged;
		public event EventHandler<BuyCoinsEventArgs> BuyCoinsHandler;
        public event EventHandler<FreeSpinsEventArgs> FreeSpinsPopupClosed;
        public event EventHandler<EventArgs> IntroFreeSpinsPopupClosed;
	    public event EventHandler<ScatterEventArgs> ScatterPopupClosed;
        public event EventHandler<GiftsFreeSpinsEventArgs> GiftsPopupObtained;
        public event Action<ExtraWinType, LevelChangedEventArgs> ExtraWinGained;
        public event EventHandler PaytableOpened;
        public event EventHandler PaytableClosed;
        public event Action Disposing;

        /// <summary>
        /// These three events start with empty handlers, so they can be raised without a null
        /// check, unlike the events above.
        /// </summary>
        public event Action<Awaiter<bool>, LevelChangedEventArgs> LevelChanged = (a, b) => { };
        public event Action FreeXpBigWinReceived = () => { };
        public event Action SpinPressed = () => { };
			
		/// <summary>
		/// Stores the services only; scene, slot, footer and sounds are built later by CreateAsync.
		/// </summary>
		public VideoSlotPlugin(int subGameId, GameService gameService, UserSettings userSettings, GameSession gameSession, bool isLoadingScreenV2 = true)
		{
			m_subGameId = subGameId;
			_gameService = gameService;
            _userSettings = userSettings;
			this._gameSession = gameSession;
            _isLoadingScreenV2 = isLoadingScreenV2;
            m_freeSpinsDescrReusable = new FreeSpinsDescr();
		}

        /// <summary>
        /// Shows or hides the footer's DOS button to match the availability message from the event
        /// aggregator.
        /// </summary>
        public void Handle(DosAvailabilityEvent dosAvailability)
        {
            if (dosAvailability.IsDosAvailable)
            {
                m_footer.ShowDosButton();
            }
            else
            {
                m_footer.HideDosButton();
            }
        }

		/// <summary>
		/// Ignored before Start or after disposal. A nested pause only records itself, and a
		/// matching unpause only consumes that record. A real change updates m_isPaused, pauses the
		/// sound manager, and posts m_scene.Active to the game thread's synchronization context
		/// instead of setting it directly.
		/// </summary>
		public virtual void Pause(bool pause)
		{
            if (IsDisposed || !IsStarted)
            {
                return;
            }
            if (pause)
			{
			    if (m_isPaused)
			    {
                    m_pausedQueue.Enqueue(true);
			    }
			}
            else
            {
                if (m_pausedQueue.Count > 0)
                {
                    m_pausedQueue.Dequeue();
                    return;
                }
            }

            m_isPaused = pause;
		    // The tickable object is active only while paused.
		    _tickable.Active = pause;

            if (m_scene != null && m_footer != null && m_soundManager != null)
			{
				m_soundManager.Pause(pause);
                m_game.Platform.GameThreadEnvironment.SynchronizationContext.Post(s => { m_scene.Active = !pause; }, m_scene);


                if (pause)
				{
                    // While paused, the footer's scene is parented under the tickable object. A
                    // cancel touch is sent so a touch in progress on the scene ends.
                    _tickable.AddChild(m_footer.Scene);
					m_scene.SendEvent(new CancelTouchEvent(new Touch(new Point(0, 0), 0)));
				}
				else
				{
                    _tickable.RemoveChild(m_footer.Scene);
                    // On resume, the line limit is refreshed, and work deferred during the pause
                    // runs: winning lines held back after an extra-win popup, then any delayed
                    // popup.
                    UpdateMaxLines();

                    if (_isWinLinesAfterPopup)
				    {
				        _isWinLinesAfterPopup = false;
				        if (m_spinResult != null && m_slot != null)
				        {
				            m_slot.ShowWinResults(m_spinResult);
				        }
				    }

				    if (m_delayedPopup != null)
				    {
				        ShowPopup(m_delayedPopup);
				    }
				}
			}
		}

		public void ActivateCheat()
        {
        }

		/// <summary>
		/// Objects whose disposal is deferred, mostly free-spin sounds that may still be playing.
		/// They are disposed together by ClearDeletionQueue.
		/// </summary>
		private Queue<IDisposable> _deletionQueue = new Queue<IDisposable>();

		private void AddToDeletionQueue(IDisposable obj)
		{
            if (obj != null)
            {
                _deletionQueue.Enqueue(obj);
            }
		}

		private void ClearDeletionQueue()
		{
			while ( _deletionQueue.Count > 0 )
			{
				_deletionQueue.Dequeue().Dispose();
			}
		}

		/// <summary>
		/// Called when the bonus mini game ends: the slot resumes, and the bonus action from
		/// OnStartBonusGame is finished and dropped so it cannot be finished twice.
		/// </summary>
		public virtual void MinigameFinished()
        {
            m_slot.ResumeFromMiniGame();
            if (m_bonusAction != null)
            {
                m_bonusAction.Finish();
		        m_bonusAction = null;
            }
        }

        /// <summary>
        /// Name of the shared package. Create layers it under the plugin's own package when
        /// building the content managers.
        /// </summary>
        protected string GetCommonPacakgeName()
        {
            return "game";
        }

        // Loading Screen
        private readonly bool _isLoadingScreenV2 = true;

        public virtual void CreateLoadingScreen(SlotsGame game, IContentManager commonContentManager)
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            // The loading screen must exist before CreateAsync, because Create reports progress to
            // it and CreateAsync calls Done on it at the end.
            m_loadingScreen = new LoadingScreen(game, commonContentManager, this.GetPackageName(), _isLoadingScreenV2);

            stopwatch.Stop();
        }

        public virtual void DestroyLoadingScreen()
        {
            m_loadingScreen.Dispose();
            m_loadingScreen = null;
        }

        /// <summary>
        /// Pushes the bet manager's current maximum line count to the slot. Skipped until both the
        /// slot and the bet manager exist.
        /// </summary>
        protected virtual void UpdateMaxLines(bool showLines = true)
        {
            if (m_slot != null && GameFeatureManager != null)
            {
                m_slot.SetMaxLinesCount(GameFeatureManager.MaxLinesCount, showLines);
            }
        }

        /// <summary>
        /// Applies the server's start-game response. It builds the bet manager, picks lines and
        /// bet, clamps lines to the allowed maximum, queues Idle and starts any unfinished bonus
        /// restore. It runs after the scene is built, because it writes to m_slot and m_footer.
        /// </summary>
        protected virtual void Init(StartGameResponse config)
        {
            if (Utils.NeedToCutBorders(m_game))
            {
                HideLinesObjects(config.linesCount);
            }

            m_spinResult = config.lastSpinResult;
            GameFeatureManager = new BetManager(m_subGameId, config, _gameSession, _eventAggregator,GameId);

            // if next spin bonus or freespin
            var lastSpinResult = config.lastSpinResult;
            // A pending gift spin or free spins must use the bet of the last spin, so the server's
            // lines and bet win over any remembered bet.
            if (lastSpinResult.nextSpinWillBeGift || IsFreeSpins(lastSpinResult))
            {
                Bet bet = lastSpinResult.bet;
                GameFeatureManager.SetLinesCount(lastSpinResult.linesCount);
                GameFeatureManager.SetFeatureValue((int)bet.value);
            }
            else
            {
                // normal spin, may restore last bet
                if (sm_lastBetUserDbId != _gameSession.SessionInfo.userDbId)
                {
                    sm_lastBet.Clear();
                }
                // Only restores a bet that Destroy saved for this same sub-game.
                if (sm_lastBet.TryGetValue(m_subGameId, out LastBet lastBet))
                {
                    GameFeatureManager.SetLinesCount(lastBet.linesCount);
                    GameFeatureManager.SetFeatureValue(lastBet.betValue);
                    GameFeatureManager.FixFeature();
                }
            }

            UpdateBetsAndLines();

            // The remembered or server line count can exceed the current maximum, for example 25
            // remembered lines with 20 allowed. The count is then lowered to 20 and the footer and
            // slot are updated to the clamped values.
            if (GameFeatureManager.MaxLinesCount < GameFeatureManager.LinesCount)
            {
                GameFeatureManager.SetLinesCount(GameFeatureManager.MaxLinesCount);
                GameFeatureManager.UpdateFeature();
                m_footer.SetLinesCount(GameFeatureManager.MaxLinesCount);
                m_footer.SetTotalBet(GameFeatureManager.TotalFeatureValue);
                m_footer.SetBet(GameFeatureManager.FeatureValue);
                m_slot.SetLinesCount(GameFeatureManager.MaxLinesCount);
            }

            // Idle is queued, not entered, so it is applied by the first OnUpdate after Start,
            // once the frame loop runs.
            SwitchToStatePending(VideoSlotPluginState.Idle);

		    if (!config.bonusGameCompleted)
		    {
		        // bonusLevel is the last completed round, so restore resumes at the next one.
		        // Level 2 restores from round 3.
		        m_restoreMiniGameFromRound = config.bonusLevel + 1;
		        HandleRestore(config);
		    }

		    _isNeedToRestoreReplayBonus = config.needToRestoreReplayBonus;
			m_slot.Init(config, m_subGameId);
		    Subscribe();
		}

        /// <summary>
        /// Paired with Unsubscribe, which Destroy calls first.
        /// </summary>
        private void Subscribe()
        {
            m_footer.DosButtonPressed += OnDOSButtonPressed;
            m_footer.Subscribe();
        }

        private void Unsubscribe()
        {
            if (m_footer != null)
            {
                m_footer.DosButtonPressed -= OnDOSButtonPressed;
                m_footer.Unsubscribe();
            }
        }

        private void HideLinesObjects(int linesCount)
        {
            // Ids are built from the line count: with 25 lines they are "lines25.right" and
            // "lines25.left". Missing objects are skipped.
            SceneObject linesObjectRight = m_scene.FindById<SceneObject>(string.Format("lines{0}.right", linesCount));
            if (linesObjectRight != null)
            {
                linesObjectRight.Visible = false;
            }

            SceneObject linesObjectLeft = m_scene.FindById<SceneObject>(string.Format("lines{0}.left", linesCount));
            if (linesObjectLeft != null)
            {
                linesObjectLeft.Visible = false;
            }
        }

	    /// <summary>
	    /// Runs the start-game request and the scene build at the same time. The request starts
	    /// first, Create runs on a thread-pool task, and the response is awaited only afterwards.
	    /// Init needs both the built scene and the response.
	    /// </summary>
	    public async Task CreateAsync(SlotsGame game, IContentManager commonContentManager,
            SceneObject contestSceneObject,
            PluginFeatures pluginFeatures,
            CancellationToken cancellationToken,
            IRequestFacade requestFacade,
            ISocialService socialService,
            IEventAggregator eventAggregator)
		{
			m_game = game;
            _pluginFeatures = pluginFeatures;
            _requestFacade = requestFacade;
            _socialService = socialService;
		    _eventAggregator = eventAggregator;
            _cancellationTokenSource = new CancellationTokenSource();

            // SafeCall is given this plugin's own cancellation token, not the cancellationToken
            // parameter, which only stops the scene build.
            var startGameRequest = _requestFacade.SafeCall( ()=> _gameService.StartGameAsync(GameId, m_subGameId), CancellationToken);

            await Task.Run(() =>
			{
			    Create(game, commonContentManager, contestSceneObject, cancellationToken);
			});

	        var startGameResponse = await startGameRequest;
            
			m_container = m_scene.FindById<SceneObject>("container");

            Init(startGameResponse);

			// Signals the loading screen only after Init has applied the server state.
			m_loadingScreen.Done();
		}

        private void OnDOSButtonPressed()
        {
            _eventAggregator.SendMessageAsync(new StartDOSEvent());
        }

        public bool IsStarted { get; private set; }

        /// <summary>
        /// Builds the whole scene off the game thread and reports progress at 5, 30 and 90 percent
        /// (40 and 60 come from the public Create). Between steps it throws
        /// OperationCanceledException when cancellationToken is cancelled.
        /// </summary>
        private void Create(SlotsGame game, IContentManager commonContentManager, SceneObject contestSceneObject, CancellationToken cancellationToken)
		{
            _tickable = new TickableObject(game);

            ContestSceneObject = contestSceneObject;

		    // Two layers of content managers: the shared "game" package over the given manager,
		    // then the plugin package over that.
		    m_commonContentManager = CompositeContentManager.Build(
		        game, commonContentManager, GetCommonPacakgeName());
            m_contentManager = CompositeContentManager.Build(game, m_commonContentManager, this.GetPackageName());

			m_scene = new SceneObject(game, m_contentManager);

			ChangeProgress(5);

			m_slot = CreateSlot(game, m_contentManager);
			cancellationToken.ThrowIfCancellationRequested();

			m_slot.Init(this.GetGameCommonPacakgeName() + ".zip", SubGameId);
            cancellationToken.ThrowIfCancellationRequested();



            SceneObject slotScene = m_slot.Scene;

			m_footer = CreateFooter(game, slotScene, m_contentManager);

		    CreateAutoSpinLogic();
			cancellationToken.ThrowIfCancellationRequested();

			SlotContainer = new SceneObject(game, m_contentManager);
            
		    // The slot container sits directly to the right of the contest panel.
		    SlotContainer.Model.Position = ContestSceneObject.Model.Position + new Vector2D(ContestSceneObject.Model.Size.Width, 0);
            Utils.FixSlotCoordinateSystemPosition(SlotContainer);

		    // Width is the coordinate system width minus the contest panel, plus both side
		    // margins. Width 1136, Left 44 and panel 200 give 1136 - 200 + 88 = 1024.
		    SlotContainer.Model.Size = new Size(
                Utils.CoordinateSystem.Width - ContestSceneObject.Model.Size.Width + Utils.CoordinateSystem.Left*2, 
                Utils.CoordinateSystem.Height);

            m_footer.ChangeIndicatorPosition(SlotContainer);

            SlotContainer.AddChild(slotScene);
			slotScene.Model.HPositionAlignment = Evtero.Graphics.HAlignment.Right;

		    m_scene.AddChild(SlotContainer);
		    m_scene.AddChild(ContestSceneObject);

            if (m_footer.Scene != null)
                m_scene.AddChild(m_footer.Scene);

            ChangeProgress(30);

            // Calls the public virtual overload, which wires events and creates the sound manager.
            // It needs m_slot and m_footer from the lines above.
            Create(game, commonContentManager);
            cancellationToken.ThrowIfCancellationRequested();

			Load(cancellationToken);

			ChangeProgress(90);
		}

		/// <summary>
		/// The loading screen may be absent, in which case progress is dropped.
		/// </summary>
		private void ChangeProgress(float value)
		{
			if (m_loadingScreen != null)
				m_loadingScreen.Advance(value);
		}

		/// <summary>
		/// Hooks all slot and footer events to this plugin's handlers, creates the sound manager,
		/// and preloads the fixed sounds plus every anticipation sound. Destroy unhooks the same
		/// handlers one by one.
		/// </summary>
		public virtual void Create(SlotsGame game, IContentManager commonContentManager)
		{
			m_slot.SlotStopped += OnSlotStopped;
			m_slot.ReelStopped += OnReelStopped;
		    m_slot.ReelTouched += OnReelTouched;
			// ReelTouched has two handlers: the cheat selector above and a broadcast of a Touch
			// message.
			m_slot.ReelTouched += e => _eventAggregator.SendMessageAsync(new Plugin.Common.Slot.Events.ReelsEvents.Touch());
			m_slot.ReelStartBounce += OnReelStartBounce;
			m_slot.ReelStartAnticipating += OnReelStartAnticipating;
			m_slot.SwipeSpin += OnSwipeSpin;
			m_slot.LinesAnimationStarted += OnLinesAnimationsStarted;
		    m_slot.BeforeLinesAnimation += OnBeforeLinesAnimation;
			m_slot.Idle += OnIdle;
			m_slot.WinLineAnimationStarted += OnWinLineAnimationStarted;
			m_slot.WinLineAnimationStoped += OnWinLineAnimationStoped;
			m_slot.StartBonusGame += OnStartBonusGame;
			m_slot.StartScatter += OnStartScatter;

            // The 12-unit downward shift is applied only on iPad layouts whose slot scene has no
            // "spin.button".
            if (m_slot.Scene.FindById("spin.button") == null && Utils.IsIPad)
            {
                FixSlotPositionForIpad(m_slot);
            }

			m_footer.SpinPressed += OnSpinPressed;
			m_footer.SpinMaxLinesPressed += OnSpinMaxLinesPressed;
			m_footer.LinesDecreasePressed += OnLinesDecreasePressed;
			m_footer.LinesIncreasePressed += OnLinesIncreasePressed;
			m_footer.LinesIncreaseMaxPressed += OnLinesIncreaseMaxPressed;
			m_footer.LinesDecreaseMaxPressed += OnLinesDecreaseMaxPressed;
			m_footer.BetDecreasePressed += OnBetDecreasePressed;
			m_footer.BetIncreasePressed += OnBetIncreasePressed;
			m_footer.BetIncreaseMaxPressed += OnBetIncreaseMaxPressed;
			m_footer.BetDecreaseMaxPressed += OnBetDecreaseMaxPressed;
			m_footer.PaytablePressed += OnPaytablePressed;
			m_slot.LineButtonPressed += OnLineButtonPressed;
			m_footer.SetWin(0);

			ChangeProgress(40);
			
		    var gameCommonContentManager = CompositeContentManager.Build(
				game, null, this.GetGameCommonPacakgeName());
			m_soundManager = new VideoSlotSoundManager(game.Platform, gameCommonContentManager, _userSettings);
            m_soundManager.PreloadSound("spin_click");
            m_soundManager.PreloadSound("spin_stop");
            m_soundManager.PreloadSound("general_win");
			var anticipationIcons = m_slot.GetAnicipationIcons();

			// Preloads one sound per anticipation icon and per reel, so with 3 icons and 5 reels
			// that is 15 sounds.
			foreach (var icon in anticipationIcons)
			{
				for (var reelIndex = 0; reelIndex < Slot.ReelsCount; reelIndex++)
				{
					m_soundManager.PreloadSound(Slot.GetAnicipationSound(icon, reelIndex));
				}
			}

			ChangeProgress(60);
			m_VideoSlotPluginState = VideoSlotPluginState.None;
			m_firstStart = true;

            // Optional configuration flag. An empty value leaves it false, and a value that does
            // not parse also leaves it false, because TryParse writes false on failure.
            string tmpBool = m_slot.Configuration.GetValue(ConfigurationSectionType.MachineMap, "saveBgColorOnGiftSpins");
		    if (!String.IsNullOrEmpty(tmpBool))
		    {
                Boolean.TryParse(tmpBool, out m_saveBgColorOnGiftSpins);
            }
		}

	    protected virtual void FixSlotPositionForIpad(Slot slot)
	    {
	        if (slot.Scene != null)
	        {
                slot.Scene.Model.Position = new Vector2D(slot.Scene.Model.Position.X, slot.Scene.Model.Position.Y + 12);
            }
        }

        protected virtual void HandleRestore(StartGameResponse startGameResponse)
        {
        }

        /// <summary>
        /// The intro sound plays only on the first Start after Create. Start then subscribes to
        /// FramePulsate, which drives every later update.
        /// </summary>
        public virtual void Start()
		{
			if (m_firstStart)
			{
				m_soundManager.PlayStreamedSound("start_slot");
			}
			m_firstStart = false;
			m_game.Platform.Window.Fullscreen = true;

			m_slot.Start();
			UpdateMaxLines();
		    IsStarted = true;
		    m_game.FramePulsate += OnPulsate;
		}

        /// <summary>
        /// Per-frame entry point. dt is in milliseconds; nothing updates while paused.
        /// </summary>
        private void OnPulsate(float dt)
        {
            GameTime time = new GameTime(m_game.TotalTime, TimeSpan.FromMilliseconds(dt));

            if (!m_isPaused)
            {
                m_slot.Update(time);
                OnUpdate(time);
            }
        }

	    public virtual void Stop()
		{
            m_game.FramePulsate -= OnPulsate;
			m_slot.Stop();
		}

	    /// <summary>
	    /// Marks the plugin disposed ahead of Destroy, so async continuations that check IsDisposed
	    /// stop early.
	    /// </summary>
	    public void WillBeDestroyed()
	    {
	        m_isDisposed = true;
	    }

	    /// <summary>
	    /// On iPad the contest panel is drawn one level above the footer.
	    /// </summary>
	    protected virtual Footer CreateFooter(SlotsGame game, SceneObject slotScene, IContentManager cm)
        {
	        var footer = new Footer(game, cm, false);

            if(Utils.IsIPad)
            {
                ContestSceneObject.DrawOrder = footer.Scene.DrawOrder + 1;
            }
            return footer;
        }

	    protected virtual Slot CreateSlot(SlotsGame game, IContentManager commonContentManager)
        {
            return new Slot(game, commonContentManager);
        }
        
        public bool IsDisposed
        {
            get { return m_isDisposed; }
        }

        /// <summary>
        /// Tears down in order: stop listening and ticking, cancel pending requests, raise
        /// Disposing, unload content, save the bet, then unhook and dispose each part. Sound and
        /// content managers are released in the finally block, after everything that loads from
        /// them, even if an earlier step throws.
        /// </summary>
        public virtual void Destroy()
        {
            Unsubscribe();

            m_isDisposed = true;
            m_game.FramePulsate -= OnPulsate;

            try
            {
                DestroyAutoSpinLogic();

                if (_tickable != null)
                {
                    _tickable.Dispose();
                }

                if (_cancellationTokenSource != null)
                {
                    _cancellationTokenSource.Cancel();
                }

                if (Disposing != null)
                {
                    Disposing();
                }
                Unload();

                if (GameFeatureManager != null)
                {
                    // Remembers the final lines and bet for this sub-game and user, for Init to
                    // restore next time.
                    LastBet lastBet = new LastBet
                    {
                        linesCount = GameFeatureManager.LinesCount,
                        betValue = GameFeatureManager.FeatureValue
                    };
                    sm_lastBet[m_subGameId] = lastBet;
                    sm_lastBetUserDbId = _gameSession.SessionInfo.userDbId;
                }
                

                if (m_slot != null)
                {
                    m_slot.SlotStopped -= OnSlotStopped;
                    m_slot.ReelStopped -= OnReelStopped;
                    m_slot.ReelTouched -= OnReelTouched;
                    m_slot.ReelStartBounce -= OnReelStartBounce;
                    m_slot.ReelStartAnticipating -= OnReelStartAnticipating;
                    m_slot.SwipeSpin -= OnSwipeSpin;
                    m_slot.Idle -= OnIdle;
                    m_slot.LinesAnimationStarted -= OnLinesAnimationsStarted;
                    m_slot.BeforeLinesAnimation -= OnBeforeLinesAnimation;
                    m_slot.WinLineAnimationStarted -= OnWinLineAnimationStarted;
                    m_slot.WinLineAnimationStoped -= OnWinLineAnimationStoped;
                    m_slot.StartBonusGame -= OnStartBonusGame;
                    m_slot.StartScatter -= OnStartScatter;
                    m_slot.LineButtonPressed -= OnLineButtonPressed;
                    m_slot.Dispose();
                    m_slot = null;
                }

                if (m_footer != null)
                {
                    m_footer.SpinPressed -= OnSpinPressed;
                    m_footer.SpinMaxLinesPressed -= OnSpinMaxLinesPressed;
                    m_footer.LinesDecreasePressed -= OnLinesDecreasePressed;
                    m_footer.LinesIncreasePressed -= OnLinesIncreasePressed;
                    m_footer.LinesIncreaseMaxPressed -= OnLinesIncreaseMaxPressed;
                    m_footer.LinesDecreaseMaxPressed -= OnLinesDecreaseMaxPressed;
                    m_footer.BetDecreasePressed -= OnBetDecreasePressed;
                    m_footer.BetIncreasePressed -= OnBetIncreasePressed;
                    m_footer.BetIncreaseMaxPressed -= OnBetIncreaseMaxPressed;
                    m_footer.BetDecreaseMaxPressed -= OnBetDecreaseMaxPressed;
                    m_footer.PaytablePressed -= OnPaytablePressed;
                    m_footer.Dispose();
                    m_footer = null;
                }

                if (m_freeSpinsIntroPopupScene != null)
                {
                    m_freeSpinsIntroPopupScene.Dispose();
                    m_freeSpinsIntroPopupScene = null;
                }

                if (m_popup != null)
                {
                    m_popup.Dispose();
                    m_popup = null;
                }

                RemoveDimSprite();
			    if (m_dimSprite != null)
			    {
			        m_dimSprite.Dispose();
			    }
                if (m_freeSpinsSound != null)
                {
                    m_freeSpinsSound.Dispose();
                    m_freeSpinsSound = null;
                }
                if (m_scene != null)
                {
                    m_scene.Dispose();
                }
            }
            finally
            {
                ClearDeletionQueue();
                if (m_soundManager != null)
                {
                    m_soundManager.Stop();
                    m_soundManager.Dispose();
                    m_soundManager = null;
                }
                if (m_contentManager != null)
                {
                    m_contentManager.Dispose();
                    m_contentManager = null;
                }
                if (m_commonContentManager != null)
                {
                    m_commonContentManager.Dispose();
                    m_commonContentManager = null;
                }
            }
        }

        /// <summary>
        /// Loads slot, footer and sounds in that order, and stops between steps if cancellation was
        /// requested.
        /// </summary>
        public virtual void Load(CancellationToken cancellationToken)
		{
			m_slot.Load();
			cancellationToken.ThrowIfCancellationRequested();

			m_footer.Load();
			cancellationToken.ThrowIfCancellationRequested();

			m_soundManager.Load();

			cancellationToken.ThrowIfCancellationRequested();
		}

        public virtual void Unload()
		{
			if (m_slot != null)
			{
				m_slot.Unload();
			}
			if (m_footer != null)
			{
			    m_footer.Unload();
            }
			if (m_soundManager != null)
			{
				m_soundManager.Stop();
			}
			if (m_contentManager != null)
			{
				m_contentManager.UnLoad();
			}
        }
        /// <summary>
        /// Receives the bonus game's win. A win arriving just as free spins end is kept so
        /// GetFreeSpinsWinAmount adds it to the free-spins total. After that the game returns to
        /// Idle and forces a full garbage collection.
        /// </summary>
        public void OnBonusWin(int amount)
        {
            if (IsFreeSpinsFinished(m_spinResult))
            {
                m_lastBonusWinDuringFreeSpins = amount;
            }
            if(m_footer != null)
            {
	            m_footer.SetWin(amount);
            }
			SwitchToState(VideoSlotPluginState.Idle);

			GC.Collect();
			GC.WaitForPendingFinalizers();
			GC.Collect();
        }

        private bool m_freeSpinsRunning;
		private int m_lastBonusWinDuringFreeSpins;

	    protected bool AreFreeSpinsRunning()
	    {
            return m_freeSpinsRunning;
	    }

        /// <summary>
        /// Free spins are pending when the descriptor for this result reports any. By default that
        /// is its freeSpins count.
        /// </summary>
        protected internal bool IsFreeSpins(SpinResult spinResult)
        {
            return GetFreeSpinsDescr(spinResult).HasFreeSpins();
        }

	    /// <summary>
	    /// True for a free-spins result that is not also a scatter or bonus.
	    /// </summary>
	    protected bool IsFreeSpinsOnly()
	    {
	        SpinResult spinResult = m_spinResult;
	        return spinResult != null && !spinResult.scatter && !spinResult.bonus && IsFreeSpins(spinResult);
	    }

		/// <summary>
		/// Free spins have just ended when none remain but some were awarded. freeSpins 0 with
		/// totalFreeSpins 10 is true; 0 with 0 is false.
		/// </summary>
		private bool IsFreeSpinsFinished(SpinResult spinResult)
		{
			return spinResult.freeSpins == 0 && spinResult.totalFreeSpins > 0;
		}

		/// <summary>
		/// Writes into the single shared descriptor instead of allocating. Overrides can fill more
		/// fields.
		/// </summary>
		protected virtual FreeSpinsDescr GetFreeSpinsDescr(SpinResult spinResult)
		{
			m_freeSpinsDescrReusable.count = spinResult.freeSpins;
			return m_freeSpinsDescrReusable;
		}

		protected virtual FreeSpinsResultsPopup CreateFreeSpinsResultsPopup()
		{
		    return new FreeSpinsResultsPopup(m_game, m_contentManager, this.GetPackageName(),
				GetFreeSpinsWinAmount(), m_spinResult.totalFreeSpins, m_container, m_slot.Configuration, _socialService.IsSharingEnabled());
		}

	    /// <summary>
	    /// Each call consumes the stored bonus win. With freeSpinsAmount 500 and a bonus of 200,
	    /// the first call returns 700 and later calls return 500.
	    /// </summary>
	    protected long GetFreeSpinsWinAmount()
	    {
            var result = m_spinResult.freeSpinsAmount + m_lastBonusWinDuringFreeSpins;
            m_lastBonusWinDuringFreeSpins = 0;
            return result;
	    }

		/// <summary>
		/// A coordinate system with a side margin (Left != 0) uses the regular footer; without one,
		/// the wide footer.
		/// </summary>
		protected virtual string GetFooterPath()
		{
			if (Utils.CoordinateSystem.Left != 0)
			{
				return "slot/footer/scene.object";
			}
			else
			{
				return "slot/footer_wide/scene.object";
			}
		}

		private readonly string m_miniGamePicUrlPattern;

		private readonly string m_freeSpinsGamePicUrlPattern;

		public Uri GetFreeSpinsGamePicUri()
		{
			return new Uri(string.Format(m_freeSpinsGamePicUrlPattern, m_subGameId));
		}
       
        protected readonly string m_iconUrlPattern;

        /// <summary>
        /// iconId is zero-based, but the pattern gets a one-based number, so icon 0 is formatted as
        /// 1.
        /// </summary>
        public virtual Uri GetIconUri(int iconId)
        {
            return new Uri(string.Format(m_iconUrlPattern, m_subGameId, iconId + 1));
        }

	    /// <summary>
	    /// Asks the server for game state again and, if a bonus game is unfinished, shows the
	    /// restore popup straight away. Failures are logged and swallowed.
	    /// </summary>
	    public async Task TryRestoreBonusGame()
	    {
	        try
	        {
                var response = await _requestFacade.SafeCall(() =>
	                _gameService.StartGameAsync(GameId, m_subGameId), CancellationToken);

	            if (!response.bonusGameCompleted)
	            {
	                m_restoreMiniGameFromRound = response.bonusLevel + 1;

	                HandleRestore(response);

	                _isNeedToRestoreReplayBonus = response.needToRestoreReplayBonus;
	               
                    if (m_restoreMiniGameFromRound != null)
	                {
	                    RestoreBonusGame();
	                }
	            }
	        }
	        catch (Exception e)
	        {
                Log.Error("Can't restore bonus game after MGAP", e);
            }
	    }

        private MiniGameRestorePopup miniGameRestorePopup;

        /// <summary>
        /// Requires m_restoreMiniGameFromRound to be set. It is read, then cleared, so Idle does
        /// not start a second restore. The popup either starts the bonus at that round or cancels
        /// the restore.
        /// </summary>
        protected void RestoreBonusGame()
        {
            int startRound = (int) m_restoreMiniGameFromRound;

            SwitchToState(VideoSlotPluginState.None);
            m_restoreMiniGameFromRound = null;

            miniGameRestorePopup = new MiniGameRestorePopup(m_game, m_contentManager, "package.zip",
                _isNeedToRestoreReplayBonus);
            
            MiniGameRestorePopup.MiniGameRestoreHandler miniGameRestoreHandler = null;
            // The handler removes itself before starting the bonus game, so a second event cannot
            // start it twice.
            miniGameRestoreHandler = () =>
            {
                miniGameRestorePopup.MiniGameRestoreEvent -= miniGameRestoreHandler;
                m_isPopupVisible = false;
                StartBonusGame(startRound);
            };

            miniGameRestorePopup.MiniGameRestoreEvent += miniGameRestoreHandler;
            miniGameRestorePopup.SendCloseRequest += RestoreBonusGamePopupClosed;
            miniGameRestorePopup.Close += reason =>
            {
                m_isPopupVisible = false;
                miniGameRestorePopup.CloseRequest();
                SwitchToState(VideoSlotPluginState.None);
            };
            m_isPopupVisible = true;
            m_footer.SetFreeSpinMode(false);
            ShowPopup(miniGameRestorePopup);
        }

	    protected virtual bool HasWinLines(SpinResult spinResult)
	    {
	        return spinResult.winLines.Count > 0;
	    }

        /// <summary>
        /// Puts a half-transparent fade sprite just under the given scene, which is moved to the
        /// top draw order. The sprite is added to Scene through ContextMarshaller and kept in
        /// m_dimSprite for RemoveDimSprite.
        /// </summary>
        protected void DimScene(SceneObject scene, bool isSceneV2 = false)
		{
            FadeSceneObject sprite = new FadeSceneObject(m_game, m_commonContentManager, 0.5f);

            scene.DrawOrder = int.MaxValue;
			sprite.DrawOrder = scene.DrawOrder - 1;
		    // The sprite is made a button with no action.
		    Utils.BuildButton(sprite, (Action)null, false);
		    m_dimSprite = sprite;

            Evtero.ContextMarshaller.Marshal(m_game, () =>
			{			    
                Scene.AddChild(sprite);
			});
        }

        protected void RemoveDimSprite()
        {
            if (m_scene != null && m_dimSprite != null)
            {
                m_scene.RemoveChild(m_dimSprite, ComponentRemoveMode.Delete);
            }
        }

		private void OnContestsMoreToggled(bool opened)
		{
			m_slot.EnableControls(m_controlsEnabled && !opened);
		}

		/// <summary>
		/// Runs when leaving a state, only on a real change. Leaving Idle disables controls and
		/// clears lines. Leaving FreeSpin after the last free spin shows the results. Leaving
		/// AutoSpin counts one auto spin as done and ends auto spins at zero.
		/// </summary>
		protected virtual void OnLeaveState( VideoSlotPluginState videoSlotPluginState)
		{
            switch (videoSlotPluginState)
            {
                case VideoSlotPluginState.Idle:
                    {
                        if (m_slot != null )
                        {
                            if (IsInAutoSpins)
                                m_footer.ShowStop(true, false);
                            EnableControls(false);
                            m_slot.ClearLines();
                            m_footer.SetWin(0);
                        }
                        break;
                    }
                case VideoSlotPluginState.FreeSpin:
                    {
                        if (IsFreeSpinsFinished(m_spinResult))
                        {
                            m_freeSpinsRunning = false;
                            _freeSpinsState = FreeSpinsState.None;
                            OnFreeSpinsFinished();
                        }
                        break;
                    }
                case VideoSlotPluginState.AutoSpin:
                    _autoSpinsCount--;
                    if (_autoSpinsCount == 0)
                        FinishAutoSpins();
                    break;
            }
		}

        private FreeSpinsState _freeSpinsState;
		private bool _isNeedToRestoreReplayBonus;

	    /// <summary>
	    /// Runs on every SwitchToState, even when the state does not change. Entering Idle again
	    /// therefore re-evaluates what comes next: a bonus restore, free spins, the next auto spin,
	    /// or waiting for input.
	    /// </summary>
	    protected virtual async void OnEnterState(VideoSlotPluginState videoSlotPluginState)
        {
            switch (videoSlotPluginState)
            {
                case VideoSlotPluginState.Idle:
                {
                    if (m_restoreMiniGameFromRound != null)
                    {
                        RestoreBonusGame();
                    }
                    else
                    {
                        if (m_spinResult != null)
                        {
                            if (IsFreeSpins(m_spinResult))
                            {
                                // Gift free spins pick their sub-state first. Ordinary free spins
                                // start directly unless _canChangeStateToFreeSpin is false.
                                if (m_spinResult.giftFreeSpins > 0)
                                {
                                    SwitchFreeSpinsState();
                                }
                                else
                                {
                                    if (_canChangeStateToFreeSpin)
                                    {
                                        _freeSpinsState = FreeSpinsState.Ordinary;
                                        SwitchToState(VideoSlotPluginState.FreeSpin);
                                    }
                                }
                            }
                            else
                            {
                                // Auto spins continue from Idle through Spin with the AutoSpin
                                // state.
                                if (_autoSpinsCount > 0)
                                {
                                    m_footer.SetAutoSpinCount(_autoSpinsCount);
                                    m_footer.SetAutoSpinMode(true);
                                    m_slot.SetAutoSpinMode(true);
                                    _freeSpinsState = FreeSpinsState.Ordinary;
                                    Spin(false, VideoSlotPluginState.AutoSpin);
                                }
                                else
                                {
                                    EnableControls(true);
                                    m_spinButtonState = SpinButtonState.Spin;
                                    _freeSpinsState = FreeSpinsState.None;
                                    m_footer.SetFreeSpinMode(false);
                                    m_footer.SetAutoSpinMode(false);
                                }
                            }
                        }

                    }
                    break;
                }
                case VideoSlotPluginState.Spin:
                {
                    // The bet is deducted locally (negative points) before the server answers, and
                    // experience is raised by the same total bet.
                    FirePointsChanged(-GameFeatureManager.TotalFeatureValue);
                    Analytics.Instance.Spin(GameFeatureManager.LinesCount, GameFeatureManager.FeatureValue, GameFeatureManager.TotalFeatureValue);
                    FireExpierenceChanged(GameFeatureManager.TotalFeatureValue);
                    PlaySpinSpund();
                    StartSpin(NewReelsEngine.SpinType.Regular);
                    break;
                }
                case VideoSlotPluginState.AutoSpin:
                {
                    FirePointsChanged(-GameFeatureManager.TotalFeatureValue);
                    Analytics.Instance.Spin(GameFeatureManager.LinesCount, GameFeatureManager.FeatureValue, GameFeatureManager.TotalFeatureValue);
                    FireExpierenceChanged(GameFeatureManager.TotalFeatureValue);
                    StartSpin(NewReelsEngine.SpinType.FreeSpin);
                    PlayFreeSpinsSound();
                    break;
                }
                case VideoSlotPluginState.FreeSpin:
                {
                    // OnFreeSpinsStarted runs once per free-spins run; m_freeSpinsRunning is reset
                    // when leaving FreeSpin after the last one.
                    if (!m_freeSpinsRunning)
                    {
                        m_freeSpinsRunning = true;
                        OnFreeSpinsStarted();
                    }
                    OnFreeSpin();
                    break;
                }
            }
		}

		/// <summary>
		/// Stops all sounds and leaves free-spin visuals. It does nothing after disposal, since it
		/// can run from popup callbacks.
		/// </summary>
		protected void StopSoundManager()
		{
		    if (IsDisposed)
		    {
		        return;
		    }
			m_soundManager.Stop();
			m_footer.SetFreeSpinMode(false);
			m_slot.FreeSpinsBgVisibility(false);
		}

        /// <summary>
        /// Gifts means every remaining free spin is a gift; otherwise gift and ordinary free spins
        /// are mixed. Bets and lines are recalculated only when the sub-state changes, because
        /// Gifts forces its own lines and bet.
        /// </summary>
        private void SwitchFreeSpinsState()
        {
            var prevState = _freeSpinsState;
            _freeSpinsState = m_spinResult.freeSpins == m_spinResult.giftFreeSpins ? FreeSpinsState.Gifts : FreeSpinsState.FreeSpinsDuringGiftFreeSpins;

            if (prevState != _freeSpinsState)
            {
                UpdateBetsAndLines();
                SwitchToState(VideoSlotPluginState.FreeSpin);
            }
            else
            {
                SwitchToState(VideoSlotPluginState.FreeSpin);
            }
        }

        protected virtual void PlaySpinSpund()
        {
            m_soundManager.PlayStreamedSound("reels_spin", true);
        }

        protected virtual void OnFreeSpinsStarted()
        {
            PauseAutoSpins();
        }

        /// <summary>
        /// Each free spin refreshes the counter, switches the footer to free-spin mode and plays
        /// the free-spin sound before spinning.
        /// </summary>
        protected virtual void OnFreeSpin()
        {
            UpdateFreeSpins();
            m_footer.SetFreeSpinMode(true);
            PlayFreeSpinsSound();
            FireExpierenceChanged(GameFeatureManager.TotalFeatureValue);
            StartFreeSpin();
        }

        protected virtual void StartFreeSpin()
        {
            StartSpin(NewReelsEngine.SpinType.FreeSpin);
        }

        protected virtual void PlayFreeSpinsSound()
        {
            // Gift free spins try three sound names in turn and stop at the first one the sound
            // manager can play.
            if (m_spinResult.giftFreeSpins > 0)
            {
                if (m_soundManager.PlayStreamedSound("gift_reels_free_spin", true) == null)
                    if (m_soundManager.PlayStreamedSound("reels_free_spin", true) == null)
                        m_soundManager.PlayStreamedSound("reels_free_spin_looping", true);
            }
            else
            {
                CreateAndPlayFreeSpinsSound();
            }
        }

	    /// <summary>
	    /// Deferred sounds are disposed first. The one-shot free-spin sound is created once per run
	    /// and replayed, and the looping song starts only if none is held.
	    /// </summary>
	    protected void CreateAndPlayFreeSpinsSound()
	    {
			ClearDeletionQueue();
			if (m_freeSpinsSound == null)
			{
				m_freeSpinsSound = m_soundManager.CreateStreamedSound("reels_free_spin");
			}
	        if (m_freeSpinsSound != null)
	        {
	            m_freeSpinsSound.Play();
	        }
	        if (_freeSpinsLoopingSong == null)
	        {
	             _freeSpinsLoopingSong = m_soundManager.PlayStreamedSound("reels_free_spin_looping", true);
	        }
		}

		/// <summary>
		/// Queues the free-spin sound for later disposal instead of disposing it now, and drops the
		/// looping song, so the next run creates fresh ones. The results popup then reports the
		/// total and raises FreeSpinsPopupClosed unless it was closed by Back.
		/// </summary>
		protected virtual void OnFreeSpinsFinished()
		{
			AddToDeletionQueue(m_freeSpinsSound);
			m_freeSpinsSound = null;
			_freeSpinsLoopingSong = null;
			var freeSpinsPopup = CreateFreeSpinsResultsPopup();			
			freeSpinsPopup.Close +=
                reason =>
                {
                    if (reason != CloseReason.ByBack)
                    {
                        FireFreeSpinsPopupClosed(new FreeSpinsEventArgs(freeSpinsPopup.IsSharingChecked, m_subGameId,  GetFreeSpinsWinAmount(), m_currentRateStatus));
                    }
                    OnFreeSpinsPopupClosed();
                };
			ShowPopup(freeSpinsPopup);
		}

		private bool _isFreeXpBigWin;
        /// <summary>
        /// The player declined the restore. The server is told to cancel it, failures are ignored,
        /// and play resumes in AutoSpin or Idle unless the plugin is gone.
        /// </summary>
        private async void RestoreBonusGamePopupClosed( object sender, EventArgs args )
        {
            miniGameRestorePopup.SendCloseRequest -= RestoreBonusGamePopupClosed;
            try
            {
                await _gameService.CancelBonusRestore(GameId, m_subGameId);
            }
            catch (Exception)
            {
                // ignored
            }
            
            if (m_isDisposed == false)
            {
                SwitchToState(IsInAutoSpins ? VideoSlotPluginState.AutoSpin : VideoSlotPluginState.Idle);   
            }
        }

	    /// <summary>
	    /// Queues a state for the next OnUpdate instead of switching now. Requesting the current
	    /// state queues nothing.
	    /// </summary>
	    protected void SwitchToStatePending(VideoSlotPluginState videoSlotPluginState)
		{
			if ( m_VideoSlotPluginState != videoSlotPluginState )
			{
				m_PendingVideoSlotPluginState = videoSlotPluginState;
			}
		}

        /// <summary>
        /// OnLeaveState runs only on a real change, but OnEnterState always runs, so switching to
        /// the current state re-enters it.
        /// </summary>
        protected void SwitchToState(VideoSlotPluginState videoSlotPluginState)
        {
            if (m_VideoSlotPluginState != videoSlotPluginState)
            {
                OnLeaveState(m_VideoSlotPluginState);
            }
            m_VideoSlotPluginState = videoSlotPluginState;
            OnEnterState(videoSlotPluginState);
        }

        protected void FireExpierenceChanged(double exp)
        {
            if (ExperienceChanged != null)
            {
                ExperienceChanged(this, new CountChangedEventArgs(exp, false));
            }
        }

        /// <summary>
        /// In the Gifts free-spin state the lines are forced to the maximum and the bet to the
        /// minimum, and the footer shows the bet of the last spin. Otherwise the footer shows the
        /// bet manager's values. Either way the new values go to the slot and are broadcast.
        /// </summary>
        protected void UpdateBetsAndLines()
        {
            if (_freeSpinsState == FreeSpinsState.Gifts)
            {
                GameFeatureManager.SetLinesCount(GameFeatureManager.MaxLinesCount);
                GameFeatureManager.SetFeatureValue(GameFeatureManager.MinFeature);
                m_footer.SetLinesCount(GameFeatureManager.MaxLinesCount);
                UpdateBetsInFooter();
            }
            else
            {
                m_footer.SetBet(GameFeatureManager.FeatureValue);
                m_footer.SetTotalBet(GameFeatureManager.TotalFeatureValue);
            }

            m_footer.SetLinesCount(GameFeatureManager.LinesCount);
            m_slot.SetLinesCount(GameFeatureManager.LinesCount);
            // This plugin also receives the message in its BetAndLinesChanged handler, but only
            // when CreateAutoSpinLogic registered it.
            _eventAggregator.SendMessage(new Plugin.Common.Slot.Events.BetEvents.BetAndLinesChanged(GameFeatureManager.LinesCount, GameFeatureManager.FeatureValue, GameFeatureManager.TotalFeatureValue));
        }

        public bool IsFreeSpinMode()
        {
            return IsFreeSpins(m_spinResult);
        }

        /// <summary>
        /// Shows the bet of the last spin. Total bet is lines times that bet, so 20 lines at a bet
        /// of 5 show 100.
        /// </summary>
        private void UpdateBetsInFooter()
        {
            m_footer.SetBet((int)m_spinResult.bet.value);
            m_footer.SetTotalBet((int)(GameFeatureManager.LinesCount * m_spinResult.bet.value));
        }

		/// <summary>
		/// After the results popup the game stops free-spin sounds and visuals, refreshes the
		/// counter and resumes any parked auto spins.
		/// </summary>
		protected virtual void OnFreeSpinsPopupClosed()
		{
		    if (IsDisposed)
		    {
		        return;
		    }

            StopSoundManager();
            UpdateFreeSpins();
            ResumeAutoSpins();
		}

		/// <summary>
		/// Free-spins background is shown while free spins remain. It is hidden when the
		/// configuration flag is set and every remaining spin is a gift.
		/// </summary>
		protected virtual void UpdateFreeSpins()
		{
			var descr = GetFreeSpinsDescr(m_spinResult);
			UpdateFreeSpinText(descr);
			m_slot.FreeSpinsBgVisibility(descr.HasFreeSpins());
            if (m_saveBgColorOnGiftSpins && m_spinResult.freeSpins == m_spinResult.giftFreeSpins)
            {
                m_slot.FreeSpinsBgVisibility(false);
            }
		}

		protected virtual void UpdateFreeSpinText(FreeSpinsDescr descr)
		{
            if(m_footer != null)
            {
                m_footer.SetFreeSpinsCounter("" + descr.count);
            }
        }

		private int m_previousFreeSpinsCount;

		private bool m_playBounceSound = true;

        /// <summary>
        /// Takes the spin response, classifies the extra win, and hands the result to the slot to
        /// stop the reels. A null response still stops the slot, with a null result. force stops
        /// the reels at once.
        /// </summary>
        protected virtual void StopSpin(SpinGameResponse spinResult, bool force)
		{
            var previousFreeSpins = m_spinResult != null ? m_spinResult.freeSpins : 0;
            if (spinResult != null)
            {
                this.m_spinResult = spinResult.spinResult;
                m_currentRateStatus = spinResult.RateStatusEnum;

                // Checks go in priority order: mega before big before five of a kind, each only
                // when its feature is enabled.
                if (_pluginFeatures.IsMegaWinEnabled &&
                    (spinResult.winType == "MEGA_WIN" || spinResult.winType == "BIGWIN_AND_DUST" ||
                     spinResult.winType == "EPIC_WIN"))
                {
                    _extraWinType = ExtraWinType.MegaWin;
                }
                else if (_pluginFeatures.IsBigWinEnabled && (spinResult.winType == "BIGWIN" || spinResult.winType == "FREE_XP_BIG_WIN"))
                {
                    _extraWinType = ExtraWinType.BigWin;
                }
                else if (_pluginFeatures.IsFiveOfKindEnabled && m_spinResult.winAmount >= GameFeatureManager.TotalFeatureValue * 2 &&
                         m_spinResult.winLines.Any(line => line.icons.Count == 5 && !line.scatter && !line.bonus))
                {
                    _extraWinType = ExtraWinType.FiveOfKinde;
                }       
                else
                {
                    _extraWinType = ExtraWinType.None;
                }
                _isFreeXpBigWin = spinResult.winType == "FREE_XP_BIG_WIN";

                // Measures how many free spins this spin added. From 3 to 12 remaining with 15 in
                // total the difference is 9, and since 15 > 12 the shown quantity is 10. From 0 to
                // 10 with 10 in total it is 10.
                int freeSpinsQuantityDifference = m_spinResult.freeSpins - previousFreeSpins;
                if (freeSpinsQuantityDifference > 1)
                {
                    m_freeSpinsQuantity = m_spinResult.totalFreeSpins > m_spinResult.freeSpins ? freeSpinsQuantityDifference + 1 : freeSpinsQuantityDifference;
                }
                UpdateBetsInFooter();
            }
			m_anticipationSoundIndex = 0;

			m_slot.Stop(spinResult != null ? spinResult.spinResult : null, force);
		}

		/// <summary>
		/// Linear search, since icon arrays are short.
		/// </summary>
		private bool HasIcon(int[] icons, int icon)
		{
			foreach (int i in icons)
			{
				if (i == icon)
				{
					return true;
				}
			}
			return false;
		}

        /// <summary>
        /// Picks one icon sound for a winning line. In free-spins-only play, or when dic is set, it
        /// plays nothing and only clears dic. Otherwise, for a normal line a wild sound wins, or
        /// else the first icon that has a sound plays. For an expanding wild, the first line icon
        /// whose column holds no wild plays.
        /// </summary>
        protected virtual void OnWinLineAnimationStarted(int[] icons, List<int> resultWinLineIcons, List<List<int>> viewReels, bool isExpandingWild )
		{
			if (IsFreeSpinsOnly() || dic)
			{
				dic = false;
			}
		    else if (!isExpandingWild)
            {
                if (HasIcon(icons, (int) SpecialIcon.Wild) && m_soundManager.PlayStreamedSound(string.Format("_i_{0:00}", (int)SpecialIcon.Wild), false) != null)
                    return;
                int lastIcon = -1;
                foreach (int icon in icons)
                {
                    if (icon != lastIcon)
                    {
                        // Sound names are "_i_" plus the icon number padded to two digits, so icon
                        // 3 maps to "_i_03". Repeated icons in a row are tried once.
                        if (m_soundManager.PlayStreamedSound(string.Format("_i_{0:00}", icon), false) != null)
                            break;
                    }
                    lastIcon = icon;
                }
            }
			else
			{
				for (int i = 0; i < resultWinLineIcons.Count; i++)
				{
					
					var isWildIcon = false;
					var iconIdx = resultWinLineIcons[i];
					// Line positions are numbered row by row. For 5 reels, position 7 is row 1,
					// column 2.
					int columnIdx = iconIdx % Slot.ReelsCount;
					int rowIdx = iconIdx / Slot.ReelsCount;
					var iconValue = viewReels[rowIdx][columnIdx];
					
				    for (int j = 0; j < viewReels.Count; j++)
					{
						if (viewReels[j][columnIdx] == (int)SpecialIcon.Wild)
						{
							isWildIcon = true;
							break;
					     }
				    }
					if (!isWildIcon && m_soundManager.PlayStreamedSound(string.Format("_i_{0:00}", iconValue), false) != null)
					{
						m_soundManager.PlayStreamedSound(string.Format("_i_{0:00}", iconValue), false);
						break;
					}
				}
			}
		}

        protected virtual void OnWinLineAnimationStoped(int[] icons, List<int> resultWinLineIcons, List<List<int>> viewReels)
        {

        }

        /// <summary>
        /// The slot's Idle event only queues Idle, so the switch happens on the next OnUpdate and
        /// waits while OnSlotStopped holds _canSwitchToState false.
        /// </summary>
        protected virtual void OnIdle()
        {
            SwitchToStatePending(VideoSlotPluginState.Idle);
        }
        
        protected bool PlayAnticipationSound(int reelIndex)
        {
            string sound = m_slot.GetAnticipationSound(reelIndex);
            return !string.IsNullOrEmpty(sound) && m_soundManager.PlaySound(sound, false) != null;
        }

        /// <summary>
        /// The reel's anticipation sound wins. Otherwise "spin_stop" plays at most once per frame,
        /// because OnUpdate sets m_playBounceSound back to true each frame. Three reels bouncing in
        /// one frame make one stop sound.
        /// </summary>
        protected virtual void OnReelStartBounce(int reelIndex)
		{
            if (!PlayAnticipationSound(reelIndex))
            {
                if (m_playBounceSound)
                {
                    m_soundManager.PlaySound("spin_stop", false);
                    m_playBounceSound = false;
                }
            }
        }

        /// <summary>
        /// Plays the anticipation sounds in list order, one per anticipating reel, and keeps the
        /// players so OnSlotStopped can clear them.
        /// </summary>
        protected virtual void OnReelStartAnticipating(int reelIndex)
        {
            if (m_slot.AnticipationSounds != null && m_anticipationSoundIndex < m_slot.AnticipationSounds.Count)
            {
                StreamingPlayer sound = m_soundManager.PlayStreamedSound(m_slot.AnticipationSounds[m_anticipationSoundIndex], false);
                if (sound != null)
                {
                    m_anticipationSounds.Add(sound);
                }
                m_anticipationSoundIndex++;
            }
        }

        protected virtual void OnReelStopped(int reelIndex)
        {
        }

        /// <summary>
        /// Lines animate straight away by default; an override can hold the action and finish it
        /// later.
        /// </summary>
        protected virtual void OnBeforeLinesAnimation(IBeforeLinesAnimationAction action)
        {
            action.Finish();
        }

        protected virtual void OnLinesAnimationsStarted()
        {
            m_soundManager.PlaySound("general_win");
        }

        /// <summary>
        /// The slot's bonus action is kept until MinigameFinished finishes it.
        /// </summary>
        protected virtual void OnStartBonusGame(IBonusAction action)
        {
            m_bonusAction = action;
            StartBonusGame(0);
        }

	    /// <summary>
	    /// startRound 0 starts a new bonus game; a higher round marks it as restored. The request
	    /// goes out only when something listens to StartBonusGameRequest, and sounds are stopped
	    /// just before.
	    /// </summary>
	    private void StartBonusGame(int startRound)
	    {
            _freeSpinsLoopingSong = null;
            var startParams = GetMiniGameStartParams();
            startParams.IsRestored = startRound > 0;
            startParams.StartRound = startRound;
            startParams.LinesCount = GameFeatureManager.LinesCount;
            startParams.Bet = GameFeatureManager.Feature;
            startParams.GamePicUrlPattern = m_miniGamePicUrlPattern;

	        if (StartBonusGameRequest != null)
	        {
				StopAllExceptOneSong();

				if (m_freeSpinsSound != null)
				{
					m_freeSpinsSound.Dispose();
					m_freeSpinsSound = null;
				}

                StartBonusGameRequest( this, new MiniGameEventArgs(startParams) );
	        }
	    }

        protected virtual MiniGame.StartParams GetMiniGameStartParams()
        {
            return new MiniGame.StartParams();
        }

	    /// <summary>
	    /// The intro popup appears only for free spins won without a scatter; otherwise the slot's
	    /// action is finished at once.
	    /// </summary>
	    protected virtual void OnStartScatter(IScattterAction action)
	    {
            if (SpinResultHelper.IsFreeSpinsWithoutScatter(this, m_spinResult))
            {
                ShowFreeSpinIntroPopup(action);
            }
            else
            {
                action.Finish();
            }
	    }

        /// <summary>
        /// Shows the free-spins intro from the slot package. Without the resource it finishes the
        /// action and returns. It closes either when the start button is clicked or when the chosen
        /// animation state (nameState, or "anim" by default) reports done. Both paths stop the
        /// music, remove the filter, dim and scene, finish the action and raise
        /// IntroFreeSpinsPopupClosed.
        /// </summary>
        protected virtual void ShowFreeSpinIntroPopup(IScattterAction action, bool isDimmed = false, string nameState = null)
        {
            SceneBuilder scenebuilder = new SceneBuilder(m_game, m_contentManager);
            
            var resource = m_contentManager.Load<SceneResource>("slot/popups/start_freespins/scene.object");
            if (resource == null)
            {
                if (action != null)
                {
                    action.Finish();
                }
                return;
            }
            SceneObject scene = scenebuilder.BuildSceneObject<SceneObject>("root", resource);
            var eventFilter = new PopupEventFilter(scene);
            m_scene.EventFilters.Add(eventFilter);

	        if (isDimmed)
	        {
                DimScene(scene);   
	        }
            
            m_freeSpinsIntroPopupScene = scene;

            Utils.CenterScene(scene, m_game);
            Utils.FixSlotCoordinateSystemPosition(scene);
            scene.Model.Position = new Vector2D(scene.Model.Position.X + _offsetStartFreeSpinsPopup, scene.Model.Position.Y);
            scene.DrawOrder = int.MaxValue;

            string txtElem = m_slot.Configuration.GetValue(ConfigurationSectionType.FreespeenMap, "startFreeSpinsText");
            // The counter text element id comes from configuration and falls back to "freespins".
            scene.FindById<TextSceneObject>(!String.IsNullOrEmpty(txtElem) ? txtElem : "freespins").Text = GetFreeSpinsCounter();
            
            AbstractButton startButton = GetStartButton(scene);

            State state = null;
            if (!String.IsNullOrEmpty(nameState))
            {
                state = scene.StateMachine.FindStateById<State>(nameState);
            }
            else
            {
                if (scene.StateMachine != null)
                {
                    state = scene.StateMachine.FindStateById<State>("anim");
                }
            }
            var song = m_soundManager.PlayStreamedSound("free_spins_intro_bg", true);

			Scene.AddChild(scene);

            if (startButton != null)
            {
                startButton.Clicked += () =>
                {
                    if (song != null)
                    {
                        song.Stop();
                    }
                    m_soundManager.PlayStreamedSound("free_spins_start");
                    m_scene.EventFilters.Remove(eventFilter);
	                RemoveDimSprite();
					Scene.RemoveChild(scene, ComponentRemoveMode.Delete);
					scene.Dispose();
                    if (action != null)
					{
						action.Finish();
					}
                    m_freeSpinsIntroPopupScene = null;
                    FireIntroFreeSpinsPopupClosed(EventArgs.Empty);
                };
            }
            
            if (state != null)
			{
                Utils.SubscribeFireOnceEvent((a) => state.EnterAction.Done += a, (a) => state.EnterAction.Done -= a,
                    () =>
                    {
                        if (IsDisposed)
                        {
                            return;
                        }
                        if (song != null)
                        {
                            song.Stop();
                        }
                        m_scene.EventFilters.Remove(eventFilter);
                        RemoveDimSprite();
                        Scene.RemoveChild(scene, ComponentRemoveMode.Delete);
                        scene.Dispose();
                        if (action != null)
		                {
			                action.Finish();
		                }
                        m_freeSpinsIntroPopupScene = null;
                        FireIntroFreeSpinsPopupClosed(EventArgs.Empty);
                    });
			    // Posting the state's id starts the animation whose completion closes the popup.
			    scene.StateMachine.PostEvent(new ParamEvent<FastString>(state.Id));
			}
		}

        /// <summary>
        /// Button id from configuration, falling back to "start_button". Also used by
        /// OnNavigateBack to close the intro by simulated click.
        /// </summary>
        private AbstractButton GetStartButton(SceneObject scene)
        {
            string buttonName = m_slot.Configuration.GetValue(ConfigurationSectionType.FreespeenMap, "startButton");
            return scene.FindById<AbstractButton>(!String.IsNullOrEmpty(buttonName) ? buttonName : "start_button");
        }

        /// <summary>
        /// Formats the quantity computed in StopSpin with comma separators.
        /// </summary>
        protected virtual string GetFreeSpinsCounter()
        {
            return Plugin.Common.StringFormater.StringSeparatedByCommaFromNumber(m_freeSpinsQuantity);
        }

	    protected CancellationToken CancellationToken
	    {
	        get { return _cancellationTokenSource.Token; }
        }

	    private bool _canSwitchToState = true;
		/// <summary>
		/// Runs when the reels have stopped. It shows the win, credits it, raises extra-win and
		/// level events, and sets up the spin button for free spins. _canSwitchToState stays false
		/// meanwhile, so the pending Idle from the slot is not applied mid-way. Any exception is
		/// logged with the list of null fields, and switching is re-enabled.
		/// </summary>
		protected virtual async void OnSlotStopped()
		{
		    if (IsDisposed)
		    {
		        return;
		    }

            Awaiter<bool> awaiter = null;
			try 
			{
			    _canSwitchToState = false;
			    _isSpinning = false;

			    if (!IsInAutoSpins)
			        m_footer.ShowStop(false, _spinResponse.spinResult.scatter || _spinResponse.spinResult.bonus);

			    _eventAggregator.SendMessageAsync(new Plugin.Common.Slot.Events.SlotEvents.SlotStoppedEvent());

			    LevelChangedEventArgs args = new LevelChangedEventArgs(_spinResponse.rewards, m_currentRateStatus);
			    if (_extraWinType != ExtraWinType.None)
			    {
			        switch (_extraWinType) // check for big and mega
			        {
			            case ExtraWinType.BigWin:
			            case ExtraWinType.MegaWin:
			                // Big and mega wins pass the level arguments with the current rate
			                // status; five of a kind passes the default rate status.
			                ExtraWinGained(_extraWinType, args);
			                break;
			            case ExtraWinType.FiveOfKinde:
			                ExtraWinGained(_extraWinType, new LevelChangedEventArgs(_spinResponse.rewards, default(RateStatus)));
			                break;
			        }
			        _isWinLinesAfterPopup = true;
			    }

			    m_previousFreeSpinsCount = m_freeSpinsDescrReusable.count;

			    StopAllExceptOneSong();
			    m_anticipationSounds.Clear();

			    // Winning lines wait for the unpause after an extra-win popup instead of showing
			    // now.
			    if (!_isWinLinesAfterPopup)
                    m_slot.ShowWinResults(m_spinResult);

                int totalWin = (int) m_spinResult.winAmount;
			    m_footer.SetWin(totalWin);
                UpdateMaxLines();

                if (totalWin >= 0)
                {
                    FirePointsChanged(totalWin);
                }

			    // Level rewards pause the game and wait until a LevelChanged handler completes the
			    // awaiter. A true result returns here without unpausing or re-enabling state
			    // switching.
			    if (_spinResponse.rewards != null)
			    {
                    Pause(true);
                    awaiter = new Awaiter<bool>();
			        awaiter.AddRef();
			        LevelChanged(awaiter, args);
			        await awaiter;

			        if (awaiter.Result)
			        {
			            return;
			        }
                    Pause(false);
			    }

			    if (_isFreeXpBigWin)
			    {
			        _isFreeXpBigWin = false;
			        FreeXpBigWinReceived();
			    }

			    // With the spin-stop feature, free spins wait for a press: the spin button is
			    // shown in the SpinFreeSpin state instead of continuing automatically.
			    if (!m_spinResult.scatter && !m_spinResult.bonus && IsFreeSpins(m_spinResult) &&
			        m_slot.IsSpinStopFeatureEnabled())
			    {
			        m_footer.ShowSpin();
			        m_spinButtonState = SpinButtonState.SpinFreeSpin;
			    }

			    if (m_freeSpinsSound != null)
			        m_freeSpinsSound.Stop();

			    _canSwitchToState = true;
			}
		    catch (Exception e)
		    {
                string crashReport = "VideoSlotPlugin OnSlotStopped() ";
		        if (m_footer == null)
		        {
                    crashReport += "m_footer == null";
		        }
		        if (GameFeatureManager == null)
		        {
                    crashReport += "GameFeatureManager == null";
                }
		        if (_spinResponse == null)
		        {
                    crashReport += "_spinResponse == null";
		        }
		        if (m_freeSpinsDescrReusable == null)
		        {
                    crashReport += "m_freeSpinsDescrReusable == null";
		        }
		        if (m_anticipationSounds == null)
		        {
                    crashReport += "m_anticipationSounds == null";
		        }
		        if (m_spinResult == null)
		        {
                    crashReport += "m_spinResult == null";
		        }
		        if (awaiter == null)
		        {
                    crashReport += "awaiter == null";
		        }
		        if (m_freeSpinsSound == null)
		        {
                    crashReport += "m_freeSpinsSound == null";
		        }
		        if (m_slot == null)
		        {
                    crashReport += "m_slot == null";
		        }
                Log.Fatal(string.Format("VideoSlotPlugin.OnSlotStopped, message: {0}, crash: {1}",crashReport, e));
                _canSwitchToState = true;
            }
		}

        /// <summary>
        /// Deferred sounds are cleared only when the last auto spin is running. All sounds stop
        /// unless free spins go on without a bonus or scatter, in which case the free-spin looping
        /// song keeps playing.
        /// </summary>
        private void StopAllExceptOneSong()
        {
            if(m_VideoSlotPluginState == VideoSlotPluginState.AutoSpin && _autoSpinsCount == 0)
            {
                ClearDeletionQueue();
            }
            if (_freeSpinsState == FreeSpinsState.None || m_spinResult.bonus || m_spinResult.scatter && !IsFreeSpins(m_spinResult))
                m_soundManager.Stop();
            else
                m_soundManager.StopAllExceptOneSong("reels_free_spin_looping");
        }

        /// <summary>
        /// Returns the icon that a line pays for, not an index. It walks the line's positions,
        /// treats a column showing any wild as wild, and stops at the first non-wild. If every
        /// position is wild, the result is the wild icon.
        /// </summary>
        protected virtual int FindIndexOfIcon(WinLineResult line, int winIconInTheRow)
        {
            List<List<int>> viewReels = m_spinResult.viewReels;
            foreach (int icon in line.icons)
            {
                int columnIdx = icon % Slot.ReelsCount;
                int rowIdx = icon / Slot.ReelsCount;
                winIconInTheRow = viewReels[rowIdx][columnIdx];
                foreach (int i in m_slot.ReelsSceneObjects[columnIdx].DisplayedIcons)
                {
                    if (i == (int)SpecialIcon.Wild)
                    {
                        winIconInTheRow = i;
                    }
                }
                if (winIconInTheRow != (int)SpecialIcon.Wild)
                {
                    break;
                }
            }
            return winIconInTheRow;
        }

		/// <summary>
		/// Starts the reels first and then asks the server for the result, repeating failed calls
		/// until cancelled. In the Gifts state the bet sent is the last spin's bet. The response is
		/// stored for OnUpdate, which stops the reels; cancellation during Destroy is swallowed.
		/// </summary>
		protected async void StartSpin(NewReelsEngine.SpinType mode)
		{
		    _isSpinning = true;
			m_slot.Spin(mode);

			try
			{
				var spinGameResponse = await _requestFacade.CallAndRepeatWhileFails(()=> 
			            _gameService.SpinAsync<SpinGameResponse>(GameFeatureManager.LinesCount, GameFeatureManager.BetId,
                        _freeSpinsState == FreeSpinsState.Gifts ? (int) m_spinResult.bet.value : GameFeatureManager.FeatureValue, GameId,
			            m_subGameId, null, m_cheatOnNextSpin), CancellationToken);

                m_cheatOnNextSpin = ApiRequest.Cheat.None;

                ProcessSpinResponse(spinGameResponse);

				m_pendingResponse = spinGameResponse;

			    if (ExperienceMultiplierChanged != null)
			    {
                    ExperienceMultiplierChanged(this, new CountChangedEventArgs(spinGameResponse.experienceMultiplier, false));
			    }
            }
            catch (OperationCanceledException)
			{
				//ignore
			}
        }

        /// <summary>
        /// Reel indexes 0 to 3 each pick a cheat for the next spin request; other indexes leave it
        /// unchanged.
        /// </summary>
        protected virtual void OnReelTouched(int index)
        {
			switch (index)
            {
                case 0:
                    m_cheatOnNextSpin = ApiRequest.Cheat.BonusGame;
                    break;
                case 1:
                    m_cheatOnNextSpin = ApiRequest.Cheat.FreeSpins;
                    break;
                case 2:
                    m_cheatOnNextSpin = ApiRequest.Cheat.GiftBonusGame;
                    break;
                case 3:
                    m_cheatOnNextSpin = ApiRequest.Cheat.Jackpot;
                    break;
            }
        }

		protected virtual void PlayStopPressedSound()
	    {
            m_soundManager.PlaySound("spin_click");
        }

		/// <summary>
		/// Callback after a successful coin purchase. It fixes the bet and makes the next max-lines
		/// spin keep the current lines.
		/// </summary>
		private void OnPlay(object sender, EventArgs args)
		{
		    GameFeatureManager.FixFeature();
			UpdateBetsAndLines();
			m_setMaxLines = false;
		}
		        

		private SpinGameResponse m_pendingResponse;

		/// <summary>
		/// Forces the reels to stop with the pending response and drops it, so OnUpdate does not
		/// stop them again.
		/// </summary>
		private void StopSpinPressed()
		{
			StopSpin(m_pendingResponse, true);
			m_pendingResponse = null;
		    if (!IsInAutoSpins || m_freeSpinsRunning)
		    {
		        m_footer.ShowStop(false, false);
		    }
		}

        private void OnSwipeSpin()
        {
            m_soundManager.Stop();
            Spin(false, VideoSlotPluginState.Spin);
        }

        /// <summary>
        /// The auto-spin panel gets first say; a press during auto spins ends them. Otherwise the
        /// button state decides. Stop plays the stop sound and returns before the click sound and
        /// the SpinPressed event.
        /// </summary>
        private void OnSpinPressed()
		{
            if (HandledByAutoSpinPanel())
                return;

            if (IsInAutoSpins)
            {
                FinishAutoSpins();
                return;
            }
			switch (m_spinButtonState)
			{
				case SpinButtonState.Spin:
					m_soundManager.Stop();
					Spin(false, VideoSlotPluginState.Spin);
                    break;
				case SpinButtonState.SpinFreeSpin:
				    StopAllExceptOneSong();
					SwitchToState(VideoSlotPluginState.Idle);
					break;
				case SpinButtonState.Stop:
					StopSpinPressed();
					PlayStopPressedSound();
					m_spinButtonState = SpinButtonState.Undefined;
					return;
				case SpinButtonState.Undefined:
					return;
			}
			m_soundManager.PlaySound("spin_click");
			SpinPressed();
		}

        /// <summary>
        /// The message is sent first and Handled is read after the send returns.
        /// </summary>
        private bool HandledByAutoSpinPanel()
        {
            var message = new Plugin.Common.Slot.Events.FooterEvents.SpinPressed();
            _eventAggregator.SendMessageAsync(message);
            return message.Handled;
        }

        /// <summary>
        /// Same as a spin press but raises lines to the maximum first. It skips the auto-spin
        /// checks, and even a Stop press plays the click sound.
        /// </summary>
        private void OnSpinMaxLinesPressed()
		{
			switch (m_spinButtonState)
			{
				case SpinButtonState.Spin:
					m_soundManager.Stop();
					Spin(true, VideoSlotPluginState.Spin);
					break;
				case SpinButtonState.SpinFreeSpin:
                    StopAllExceptOneSong();
					SwitchToState(VideoSlotPluginState.Idle);
					break;
				case SpinButtonState.Stop:
					StopSpinPressed();
					break;
			}
			m_soundManager.PlaySound("spin_click");
			SpinPressed();
		}

		private bool m_setMaxLines = true;

        /// <summary>
        /// Ends in the buy-coins flow when coins are below the minimum bet or the bet does not
        /// validate, and ends any auto spins then. Otherwise it switches to the given state, which
        /// starts the spin, and broadcasts Accelerate.
        /// </summary>
        private void Spin(bool maxLines, VideoSlotPluginState mode = VideoSlotPluginState.Spin)
        {
            _eventAggregator.SendMessageAsync(new Plugin.Common.Slot.Events.SlotEvents.SpinStartedEvent());

            if (_gameSession.CurrentCoins < GameFeatureManager.MinFeature)
            {
                BuyCoinsHandler(this, new BuyCoinsEventArgs(null));
                if (IsInAutoSpins)
                    FinishAutoSpins();
                return;
            }
            if (maxLines && m_setMaxLines)
            {
                GameFeatureManager.SetMaxLines();
                UpdateBetsAndLines();
            }
            // m_setMaxLines is false only for the one spin right after a coin purchase.
            m_setMaxLines = true;
            if (GameFeatureManager.ValidateBet())
            {
                SwitchToState(mode);
                _eventAggregator.SendMessageAsync(new Plugin.Common.Slot.Events.ReelsEvents.Accelerate());
            }
            else
            {
                m_slot.ClearLines();
                BuyCoinsHandler(this, new BuyCoinsEventArgs(new EventHandler(OnPlay)));
                if (IsInAutoSpins)
                    FinishAutoSpins();
            }

            StopWinningSounds();
        }

        /// <summary>
        /// Stops each icon's win sound for the icons now shown on every reel.
        /// </summary>
        private void StopWinningSounds()
        {
            if (m_soundManager != null && m_slot != null && m_slot.ReelsSceneObjects != null)
            {
                foreach (ReelSceneObject reelSceneObject in m_slot.ReelsSceneObjects)
                {
                    if (reelSceneObject != null)
                        if (reelSceneObject.DisplayedIcons != null)
                            foreach (int i in reelSceneObject.DisplayedIcons)
                            {
                                m_soundManager.StopStreamedSound(string.Format("_i_{0:00}", i));
                            }
                }
            }
        }

        /// <summary>
        /// The sound follows the actual change: if DecreaseLines leaves the count unchanged, for
        /// example at 1 line, "increase" plays.
        /// </summary>
        protected virtual void OnLinesDecreasePressed()
        {
            m_footer.SetWin(0);
            int lineCount = GameFeatureManager.LinesCount;
            GameFeatureManager.DecreaseLines();
            m_soundManager.PlaySound(GameFeatureManager.LinesCount < lineCount ? "decrease" : "increase");
            UpdateBetsAndLines();
            m_slot.ShowLines(GameFeatureManager.LinesCount);
        }

		protected virtual void OnLinesIncreasePressed()
		{
            m_footer.SetWin(0);
		    int lineCount = GameFeatureManager.LinesCount;
			GameFeatureManager.IncreaseLines();
			m_soundManager.Stop();
            m_soundManager.PlaySound(GameFeatureManager.LinesCount > lineCount ? "increase" : "decrease");
			UpdateBetsAndLines();
			m_slot.ShowLines(GameFeatureManager.LinesCount);
		}

		protected virtual void OnLinesIncreaseMaxPressed()
		{
            m_footer.SetWin(0);
			GameFeatureManager.SetMaxLines();
		    m_soundManager.Stop();
			m_soundManager.PlaySound("increase");
			UpdateBetsAndLines();
			m_slot.ShowLines(GameFeatureManager.LinesCount);
		}

		protected virtual void OnLinesDecreaseMaxPressed()
		{
            m_footer.SetWin(0);
			GameFeatureManager.SetLinesCount(1);
			m_soundManager.Stop();
			m_soundManager.PlaySound("decrease");
			UpdateBetsAndLines();
			m_slot.ShowLines(GameFeatureManager.LinesCount);
		}

		/// <summary>
		/// If the bet cannot go higher, FeatureValue is unchanged and the "decrease" sound plays.
		/// </summary>
		private void OnBetIncreasePressed()
		{
            m_footer.SetWin(0);
            int feature = GameFeatureManager.FeatureValue;
			GameFeatureManager.IncreaseFeature();
		    m_soundManager.PlaySound(GameFeatureManager.FeatureValue > feature ? "increase" : "decrease");
			UpdateBetsAndLines();
		}

		void OnBetIncreaseMaxPressed()
		{
            m_footer.SetWin(0);
			GameFeatureManager.SetMaxFeature();
			m_soundManager.PlaySound("increase");
			UpdateBetsAndLines();
		}

		/// <summary>
		/// If the bet cannot go lower, FeatureValue is unchanged and the "increase" sound plays.
		/// </summary>
		private void OnBetDecreasePressed()
		{
            m_footer.SetWin(0);
		    int feature = GameFeatureManager.FeatureValue;
			GameFeatureManager.DecreaseFeature();
            m_soundManager.PlaySound(GameFeatureManager.FeatureValue < feature ? "decrease" : "increase");
			UpdateBetsAndLines();
		}

		void OnBetDecreaseMaxPressed()
		{
            m_footer.SetWin(0);
			GameFeatureManager.SetFeatureValue(1);
			m_soundManager.PlaySound("decrease");
			UpdateBetsAndLines();
		}

		/// <summary>
		/// Fills default button ids for the paytable when the slot's configuration has none, then
		/// opens it as a popup with paytable music and controls disabled.
		/// </summary>
		private void OnPaytablePressed()
		{
			if (m_slot.Configuration.PaytableConfiguration.Count <= 0)
			{
				m_slot.Configuration.PaytableConfiguration.Add("closeButton", "backtogame.button");
				m_slot.Configuration.PaytableConfiguration.Add("prevButton", "back.button");
				m_slot.Configuration.PaytableConfiguration.Add("nextButton", "next.button");
				m_slot.Configuration.PaytableConfiguration.Add("lockPlaceholder", "lock{0}.placeholder");
			}

			Paytable paytable = new Paytable(m_game, m_contentManager, this.GetPackageName(),
            m_slot.Configuration, GameFeatureManager.MaxLinesCount, m_container);
			if (PaytableOpened != null)
			{
				PaytableOpened(this, EventArgs.Empty);
			}
			ShowPopup(paytable);
			EnableControls(false);
			paytable.Close += delegate
			{
				m_soundManager.Stop();
				if (PaytableClosed != null)
				{
					PaytableClosed(this, EventArgs.Empty);
				}
			};
			m_slot.ClearLines();
			m_soundManager.Stop();
			m_soundManager.PlaySound("paytable_click");
            m_soundManager.PlayStreamedSound("paytable_bg_music", true);
		}

		/// <summary>
		/// Line buttons are zero-based, so button 0 selects 1 line. A choice above the maximum
		/// changes nothing, but a sound still plays, chosen against PrevLinesCount.
		/// </summary>
		private void OnLineButtonPressed(int lineIndex)
		{
            m_footer.SetWin(0);
		    int lineCount = lineIndex + 1;
			if (lineCount <= GameFeatureManager.MaxLinesCount)
			{
				GameFeatureManager.SetLinesCount(lineCount);
				UpdateBetsAndLines();
				m_slot.ShowLines(GameFeatureManager.LinesCount);
			}
            m_soundManager.PlaySound(GameFeatureManager.LinesCount > GameFeatureManager.PrevLinesCount ? "increase" : "decrease");
		}

        /// <summary>
        /// Negative values deduct a bet, positive ones credit a win. The footer balance is
        /// refreshed from the session afterwards.
        /// </summary>
        protected virtual void FirePointsChanged(long totalWin)
		{
			if (PointsChanged != null)
			{
                PointsChanged(this, new CountChangedEventArgs(totalWin, false));
			}
            m_footer.SetBalance(_gameSession.CurrentCoins);
		}

        /// <summary>
        /// Same as FirePointsChanged but raises the event with its second argument true.
        /// </summary>
        protected void AddMoney(long totalWin)
        {
            if (PointsChanged != null)
            {
                PointsChanged(this, new CountChangedEventArgs(totalWin, true));
            }
            m_footer.SetBalance(_gameSession.CurrentCoins);
        }

        /// <summary>
        /// Remembers the setting and applies it to both footer and slot. It does nothing after
        /// disposal, since popup callbacks can arrive late.
        /// </summary>
        protected virtual void EnableControls(bool enable)
		{
		    if (IsDisposed)
		    {
		        return;
		    }

			m_controlsEnabled = enable;
            m_footer.EnableControls(enable);
			m_slot.EnableControls(enable);
		}

	    private SpinGameResponse _spinResponse;

	    protected virtual void ProcessSpinResponse(SpinGameResponse response)
	    {
            _spinResponse = response;
	    }

		/// <summary>
		/// Frame step. It shows the Stop button once the slot can stop (not for random-wild
		/// results), stops the reels with the pending response when the slot needs to, then applies
		/// a queued state unless OnSlotStopped is in progress.
		/// </summary>
		protected virtual void OnUpdate(GameTime time)
		{
			m_playBounceSound = true;
			if (m_pendingResponse != null && m_slot != null)
			{
				if (m_slot.CanStop() && !m_pendingResponse.spinResult.randomWilds)
				{
                    bool IsScatterAndBonus = m_pendingResponse.spinResult.scatter || m_pendingResponse.spinResult.bonus;
					m_footer.ShowStop(true, IsScatterAndBonus);

					m_spinButtonState = SpinButtonState.Stop;
				}
				if (m_slot.NeedStop())
				{
					StopSpin(m_pendingResponse, false);
					m_pendingResponse = null;
				}
			}
			
			if (m_PendingVideoSlotPluginState != VideoSlotPluginState.None && _canSwitchToState)
			{
				SwitchToState(m_PendingVideoSlotPluginState);
				m_PendingVideoSlotPluginState = VideoSlotPluginState.None;
			}
		}

        protected void FireFreeSpinsPopupClosed(FreeSpinsEventArgs args)
        {
            FreeSpinsPopupClosed(this, args);
        }
        
        protected void FireScatterPopupClosed(ScatterEventArgs args)
        {
            ScatterPopupClosed(this, args);
        }

        protected void FireIntroFreeSpinsPopupClosed(EventArgs args)
        {
            if (IntroFreeSpinsPopupClosed != null)
            {
                IntroFreeSpinsPopupClosed(this, EventArgs.Empty);
            }
        }
        
        /// <summary>
        /// Paused: the popup is kept and shown on resume. Otherwise it is positioned for the
        /// layout, dimmed, added on top, and given an event filter. Close removes it through
        /// PopupOnClose. A popup with a sound name stops other sounds.
        /// </summary>
        public void ShowPopup(Popup popup)
        {
            if(IsPaused)
            {
                m_delayedPopup = popup;
                return;
            }
            if(IsDisposed)
            {
                return;
            }
            popup.Scene.DrawOrder = int.MaxValue;

            if (Utils.IsIPad)
            {
                if (popup is MiniGameRestorePopup)
                {
                    Utils.CenterScene(popup.Scene, m_game);
                    Utils.FixSlotCoordinateSystemPosition(popup.Scene);
                }
                else
                {
                    if (!popup.isV2scene())
                    {
                        if (popup.Scene != null)
                        {
                            Utils.FixSlotCoordinateSystemPosition(popup.Scene);
                            int width = popup.Scene.Model.Size.Width > 0 ? popup.Scene.Model.Size.Width : ((SceneObject)popup.Scene.Components.All[0]).Model.Size.Width;
                            // Centres a non-V2 popup across the coordinate system. Left 0, width
                            // 1024 and a popup 800 wide give an X origin of -112. A popup without
                            // a width uses its first child's width.
                            popup.Scene.Model.Origin = new Vector2D(-(Utils.CoordinateSystem.Left + ((Utils.CoordinateSystem.Width - width) * 0.5f)), popup.Scene.Model.Origin.Y);
                        }
                    }
                    else
                    {
                        Utils.FixSlotCoordinateSystemPosition(popup.Scene);
                    }
                }
            }
            else
            {
                Utils.FixSlotCoordinateSystemPosition(popup.Scene);
            }
            popup.Initialize();
            DimScene(popup.Scene);
			m_scene.AddChild(popup.Scene);
            popup.SceneAdded();

            if(popup.isV2scene())
            {
                popup.UpdateState();
            }

            m_eventFilter = new PopupEventFilter(popup.Scene);
            m_scene.EventFilters.Add(m_eventFilter);
            m_popup = popup;
            m_slot.ActivateLinesAction(false);
            m_popup.Close += reason =>
            {
                PopupOnClose();
            };

            if (popup.GetNameSound() != String.Empty)
            {
                m_soundManager.Stop();
                m_soundManager.PlaySound(popup.GetNameSound(), true);
            }
            if (m_delayedPopup != null)
            {
                m_delayedPopup = null;
            }
        }

        Popup m_popup;

        /// <summary>
        /// Undoes ShowPopup: removes the event filter, dim sprite and popup scene, disposes the
        /// popup, re-enables line actions, then restores controls.
        /// </summary>
        public void PopupOnClose()
        {
            if(m_eventFilter != null)
            {
                m_scene.EventFilters.Remove(m_eventFilter);
                m_eventFilter = null;
            }
            
            if (m_popup != null)
            {
                if (m_popup.Scene != null)
                {
		            RemoveDimSprite();
					m_scene.RemoveChild(m_popup.Scene, ComponentRemoveMode.Delete);
                    m_popup.Dispose();
                }
                m_popup = null;
            }
            if (m_slot != null)
            {
                m_slot.ActivateLinesAction(true);
            }
            EnableContrlsAfterClosePopup();
        }

	    /// <summary>
	    /// Controls stay disabled after a popup while auto spins or free spins continue, because
	    /// those drive the next spin themselves.
	    /// </summary>
	    protected virtual void EnableContrlsAfterClosePopup()
	    {
            EnableControls(!IsInAutoSpins && !IsFreeSpins(m_spinResult));
	    }

	    private List<StreamingPlayer> m_anticipationSounds = new List<StreamingPlayer>();

	    /// <summary>
	    /// Back closes the open popup or presses the free-spins intro's start button; it returns
	    /// false only when neither is showing.
	    /// </summary>
	    public virtual bool OnNavigateBack()
	    {
            if (m_popup != null)
            {
                m_popup.Back();
                return true;
            }
            else if (m_freeSpinsIntroPopupScene != null)
            {
                AbstractButton startButton = GetStartButton(m_freeSpinsIntroPopupScene);
                if (startButton != null)
                {
                    startButton.DoClick();
                }
                return true;
            }
		    return false;
	    }	    

        /// <summary>
        /// Counts parked auto spins too, so auto spins stay active during free spins.
        /// </summary>
        bool IsInAutoSpins
        {
            get { return _autoSpinsCount > 0 || _autoSpinsLeftCount > 0; }
        }

	    /// <summary>
	    /// Only with the auto-spin feature enabled: it builds the panel from the footer's
	    /// "SpinsPanel" and registers this plugin and the panel as listeners. Long presses, swipes
	    /// and spin presses are broadcast to the panel. Only then does this plugin receive
	    /// auto-spin start and bet-change messages.
	    /// </summary>
	    void CreateAutoSpinLogic()
	    {
            if (_pluginFeatures.IsAutoSpinEnabled)
            {
                var views = m_footer.Scene.FindById<SceneObject>("SpinsPanel");
                var autoSpinController = new Plugin.Common.Slot.Footer.AutoSpin.AutoSpinPanelController(Plugin.Common.Slot.Footer.AutoSpin.AutoSpinPanelViewHelper.CreateAutoSpinPanelView(views, _eventAggregator));
                _autoSpinController = autoSpinController;

                _analiticsComponent = new Plugin.Common.Slot.AutoSpinGoogleAnaliticsComponent();

                _eventAggregator.AddListener(this);
                _eventAggregator.AddListener(autoSpinController);
                _eventAggregator.AddListener(_analiticsComponent);

                m_footer.SpinButtonStates = Plugin.Common.Slot.Footer.SpinButtons.SpinButtonStateIds.AutoSpin;
                m_footer.LongSpinPressed += () =>
                {
                    if (!IsInAutoSpins && m_spinButtonState == SpinButtonState.Spin)
                        _eventAggregator.SendMessageAsync(new Plugin.Common.Slot.Events.FooterEvents.LongSpinPressed());
                };

                m_slot.SwipeSpin += () => { _eventAggregator.SendMessageAsync(new Plugin.Common.Slot.Events.FooterEvents.SpinPressed()); };

                SpinPressed += () => { _eventAggregator.SendMessageAsync(new Plugin.Common.Slot.Events.FooterEvents.SpinPressed()); };
            }
	    }

	    void DestroyAutoSpinLogic()
	    {
	        if (_autoSpinController != null && _analiticsComponent != null)
	        {
	            _eventAggregator.RemoveListener(this);
	            _eventAggregator.RemoveListener(_autoSpinController);
	            _eventAggregator.RemoveListener(_analiticsComponent);
	        }
	    }

        /// <summary>
        /// Stops auto spins. Sounds are stopped, End reports the count left, and counters and
        /// footer are reset. During a running spin it only updates the stop button. Otherwise, with
        /// the spin-stop feature during free spins, it sets the state directly so the following
        /// switch to Idle leaves FreeSpin or re-enters Idle.
        /// </summary>
        void FinishAutoSpins()
        {
            AddToDeletionQueue(m_freeSpinsSound);
            m_freeSpinsSound = null;
            _freeSpinsLoopingSong = null;
            m_soundManager.Stop();
            PlayStopPressedSound();
            _eventAggregator.SendMessageAsync(new Plugin.Common.Slot.Events.AutoSpinEvents.End(_autoSpinsCount));
            _autoSpinsCount = _autoSpinsLeftCount = 0;
            m_footer.SpinButtonStates = _pluginFeatures.IsAutoSpinEnabled ? 
                (m_freeSpinsRunning ? Plugin.Common.Slot.Footer.SpinButtons.SpinButtonStateIds.AutoSpinOnFreeSpins : Plugin.Common.Slot.Footer.SpinButtons.SpinButtonStateIds.AutoSpin) 
                : Plugin.Common.Slot.Footer.SpinButtons.SpinButtonStateIds.Default;
            m_footer.SetAutoSpinCount(0);
            m_footer.SetAutoSpinMode(false);
            m_slot.SetAutoSpinMode(false);
            if (_isSpinning)
            {
                m_footer.ShowStop(m_spinButtonState == SpinButtonState.Stop, false);
                return;
            }
            else if (!m_spinResult.scatter && !m_spinResult.bonus && IsFreeSpins(m_spinResult) && m_slot.IsSpinStopFeatureEnabled())
            {
                m_spinButtonState = m_freeSpinsRunning ? SpinButtonState.SpinFreeSpin : SpinButtonState.Spin;
                m_VideoSlotPluginState = m_freeSpinsRunning ? VideoSlotPluginState.FreeSpin : VideoSlotPluginState.Idle;
                m_footer.EnableControls(true);
                m_footer.ShowSpin();
            }
            else
            {
                m_footer.EnableControls(false);
                m_footer.ShowStop(false, false);
            }
            SwitchToState(VideoSlotPluginState.Idle);
        }

        /// <summary>
        /// Moves the remaining auto spins aside while free spins run, so Idle does not start auto
        /// spins in between, and shows the matching spin button.
        /// </summary>
        void PauseAutoSpins()
        {
            m_footer.SpinButtonStates = _pluginFeatures.IsAutoSpinEnabled ? 
                (IsInAutoSpins ? Plugin.Common.Slot.Footer.SpinButtons.SpinButtonStateIds.ActiveAutoSpinOnFreeSpins : Plugin.Common.Slot.Footer.SpinButtons.SpinButtonStateIds.AutoSpinOnFreeSpins) 
                : Plugin.Common.Slot.Footer.SpinButtons.SpinButtonStateIds.Default;
            if (IsInAutoSpins)
            {
                _autoSpinsLeftCount = _autoSpinsCount;
                _autoSpinsCount = 0;
                m_slot.SetAutoSpinMode(false);
            }
        }

        /// <summary>
        /// Brings parked auto spins back after free spins and re-enters Idle to continue them.
        /// </summary>
        void ResumeAutoSpins()
        {
            if (_autoSpinsLeftCount > 0)
            {
                m_slot.SetAutoSpinMode(true);
                _autoSpinsCount = _autoSpinsLeftCount;
                _autoSpinsLeftCount = 0;
            }
            m_footer.SpinButtonStates = _pluginFeatures.IsAutoSpinEnabled ?
                (IsInAutoSpins ? Plugin.Common.Slot.Footer.SpinButtons.SpinButtonStateIds.ActiveAutoSpin : Plugin.Common.Slot.Footer.SpinButtons.SpinButtonStateIds.AutoSpin)
                : Plugin.Common.Slot.Footer.SpinButtons.SpinButtonStateIds.Default;
            if (IsInAutoSpins)
                SwitchToState(VideoSlotPluginState.Idle);
        }

        /// <summary>
        /// Sets the count and re-enters Idle, which starts the first auto spin.
        /// </summary>
        public virtual void Handle(Plugin.Common.Slot.Events.AutoSpinEvents.Start message)
        {
            _autoSpinsCount = message.Count;
            m_footer.SpinButtonStates = Plugin.Common.Slot.Footer.SpinButtons.SpinButtonStateIds.ActiveAutoSpin;
            SwitchToState(VideoSlotPluginState.Idle); // start autospins logic
        }

        /// <summary>
        /// Mirrors a broadcast bet change into the footer, including changes sent by
        /// UpdateBetsAndLines.
        /// </summary>
        public void Handle(Plugin.Common.Slot.Events.BetEvents.BetAndLinesChanged message)
        {
            m_footer.SetLinesCount(message.LinesCount);
            m_footer.SetTotalBet(message.TotalBet);
            m_footer.SetBet((int)message.Bet);
        }
    }
}
