/*
 * Runs the contest panel shown while a contest is live. It builds its scene from loaded resources
 * and shows a countdown, a progress bar, a prize pool drawn as one text object per character, and
 * a sub panel chosen from the contest data. Update(ContestInfo) is the data entry point. The first
 * call leaves Loading through Init and picks the Login, Threshold or Running sub panel; later
 * calls keep the smaller countdown and push data into the sub panel and the open list.
 * Update(GameTime) counts time down per frame. A more button opens an overlay of four list buttons
 * whose lists are built on first use; HandleBack and Close unwind that overlay.
 */
namespace BrivaRix.Common.Screens.Contests
{
    using Evtero;
    using Evtero.Content;
    using Evtero.Scene;
    using Evtero.SceneV2;
    using Evtero.SceneV2.Resource;
    using Evtero.SceneV2.Widgets;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using Common.FeaturesChecker;
    using Common.Managers.Contests;
    using Common.Screens.Contests.Data;
    using Common.Screens.Contests.History;
    using Common.Screens.Contests.Prizes;
    using Common.Screens.Contests.Running;
    using Common.Screens.Contests.Top3;
    using Common.Screens.Popups;
    using Common.Utils;
    using Slots.Common.DeviceInfo;
    using Slots.Common;
    using Slots.Common.Lobby.Model.Contests.Response;
    using Slots.Common.Utils;

    /// <summary>
    /// Keeps two separate states: _currentState picks which sub panel fills ItemsPlace, and
    /// _currentSubPanelState picks which list, if any, the overlay shows.
    /// </summary>
    internal class ContestRunningPanel : ContestPanelState
    {
        /// <summary>
        /// Loading lasts until the first Update(ContestInfo); no branch of SwitchToState builds a
        /// sub panel for it.
        /// </summary>
        private enum State
        {
            Loading,
            Threshold,
            Running,
            Login,
        }

        /// <summary>
        /// Members are posted to the more button's state machine by ToggleSubPanelState; each
        /// carries the Value string shown.
        /// </summary>
        private enum MoreButtonState
        {
            [Slots.Common.Helpers.Value("up")]
            Closed,

            [Slots.Common.Helpers.Value("up2")]
            Opened,

            [Slots.Common.Helpers.Value("up3")]
            OpenedLong,
        }

        /// <summary>
        /// Members are posted to the overlay's state machine; None means no list is open and the
        /// four buttons are shown.
        /// </summary>
        private enum SubPanelState
        {
            [Slots.Common.Helpers.Value("expand_all_prizes")]
            Prizes,

            [Slots.Common.Helpers.Value("expand_top3")]
            Top3,

            [Slots.Common.Helpers.Value("expand_running")]
            Running,

            [Slots.Common.Helpers.Value("win_history")]
            History,

            [Slots.Common.Helpers.Value("show_buttons")]
            None,
        }

        /// <summary>
        /// Preloaded in the constructor and played once each time OnThresholdPassed fires.
        /// </summary>
        private const string THRESHOLD_PASSED_SOUND = "ThresholdPassed.ogg";

        private readonly IContentManager _contentManager;
        private readonly FeaturesChecker _featuresChecker;
        private readonly IDeviceInfo _deviceInfo;

        private readonly ContestsManager _contestsManager;

        /// <summary>
        /// The overlay counts as open exactly while it is a child of _sceneObject, which
        /// IsMoreOpened tests.
        /// </summary>
        private readonly SceneObject _panels;
        private readonly TextSceneObject _time;

        /// <summary>
        /// Scene descriptions of the Counter's CounterText and Divider children, used to build more
        /// pool objects once every pooled one is in use.
        /// </summary>
        private readonly SceneObjectResource _digitResource;
        private readonly SceneObjectResource _delimiterResource;

        /// <summary>
        /// The pools only grow; CreateDigit and CreateDelimiter treat any pooled object with no
        /// parent as free to reuse.
        /// </summary>
        private readonly SceneObject _prizePool;
        private readonly List<TextSceneObject> _digitsPool;
        private readonly List<SceneObject> _delimitersPool;

        private SubPanelState _currentSubPanelState;
        private State _currentState;

        /// <summary>
        /// Remaining time in milliseconds, decremented every frame; _lastTtf holds the whole second
        /// last shown, so the text is redrawn at most once per second.
        /// </summary>
        private double _ttf;
        private long _lastTtf;

        private readonly SceneObject _sceneObject;
        private readonly SceneResource _sceneResource;
        private readonly SceneBuilder _sceneBuilder;

        private readonly SceneObject _itemsPlace;

        /// <summary>
        /// Set only by Init(ContestUserListDto) and used in Update(GameTime) as the divisor of the
        /// progress fraction, so it must be in the same unit as _ttf.
        /// </summary>
        private long _duration;

        /// <summary>
        /// Replaced on each SwitchToState, which disposes the previous one first.
        /// </summary>
        private ContestSubPanel _subPanel;

        private readonly Button _moreButton;

        /// <summary>
        /// The latest data from Update; ToggleMore reads its Rank and OnShow passes it to
        /// UpdateModels. The more button stays hidden until Threshold or Running is entered, which
        /// happens only after Update has set this field.
        /// </summary>
        private ContestInfo _contestInfo;
        /// <summary>
        /// The lists and their bindings stay null until OnShow first needs them, which is why
        /// Dispose checks each binding for null.
        /// </summary>
        private TableView _prizesList;
        private TableView _top3List;
        private TextSceneObject _onlineText;
        private TableView _running;
        private TableView _history;
        private ContestHistoryBinding _historyBinding;
        private ContestRunningBinding _runningBinding;
        private ContestTop3Binding _top3Binding;
        private ContestPrizesBinding _prizesBinding;
        private readonly TextSceneObject _playersCount;
        private readonly ContestProgress _progress;

        /// <summary>
        /// Disposes the sub panel and only those bindings that were created.
        /// </summary>
        public override void Dispose()
        {
            if (_subPanel != null)
                _subPanel.Dispose();

            if (_historyBinding != null)
                _historyBinding.Dispose();

            if (_runningBinding != null)
                _runningBinding.Dispose();

            if (_top3Binding != null)
                _top3Binding.Dispose();

            if (_prizesBinding != null)
                _prizesBinding.Dispose();
        }

        public override SceneObject SceneObject
        {
            get
            {
                return _sceneObject;
            }
        }

        /// <summary>
        /// Builds both scenes, wires the five buttons to handlers and sounds, moves the Counter's
        /// template children into the pools, and fills ItemsPlace with a preloader until the first
        /// SwitchToState.
        /// </summary>
        public ContestRunningPanel(IContentManager contentManager, IContestPanelEventHandler eventHandler, FeaturesChecker featuresChecker, IDeviceInfo deviceInfo)
            : base(eventHandler)
        {
            _soundManager.PreloadSound(THRESHOLD_PASSED_SOUND);
            _soundManager.Load();

            _contentManager = contentManager;
            _featuresChecker = featuresChecker;
            _deviceInfo = deviceInfo;

            _digitsPool = new List<TextSceneObject>();
            _delimitersPool = new List<SceneObject>();

            _sceneBuilder = new SceneBuilder(Static.Game, contentManager);

            _sceneResource = _contentManager.Load<SceneResource>(@"scene.object");
            _sceneObject = _sceneBuilder.BuildSceneObject<SceneObject>(@"root".Make(), _sceneResource);

            _moreButton = _sceneObject.FindById<Button>(@"OptionsBtn");
            _moreButton.Clicked += ToggleMore;
            _soundManager.Subscribe(_moreButton);

            _time = _sceneObject.FindById<TextSceneObject>(@"TimeText");

            var panelsResource = _contentManager.Load<SceneResource>(@"scenePanels.object");
            _panels = _sceneBuilder.BuildSceneObject<SceneObject>(@"root".Make(), panelsResource);
            // Drawing the overlay last keeps it above the main panel while attached.
            _panels.DrawOrder = int.MaxValue;

            var prizesButton = _panels.FindById<Button>(@"AllPrizesBtn");
            prizesButton.Clicked += PrizesOnClicked;

            var top3Button = _panels.FindById<Button>(@"TopBtn");
            top3Button.Clicked += Top3OnClicked;

            var runningButton = _panels.FindById<Button>(@"RunningBtn");
            runningButton.Clicked += RunningOnClicked;

            var historyButton = _panels.FindById<Button>(@"WinHistoryBtn");
            historyButton.Clicked += HistoryOnClicked;

            _soundManager.Subscribe(prizesButton);
            _soundManager.Subscribe(top3Button);
            _soundManager.Subscribe(runningButton);
            _soundManager.Subscribe(historyButton);

            var counter = _sceneObject.FindById<SceneObject>(@"Counter");

            var counterText = counter.FindById<TextSceneObject>(@"CounterText");

            // Detaching the template leaves its Parent null, so CreateDigit hands it out as the
            // first free digit; the Divider is moved the same way below.
            counter.RemoveChild(counterText);

            counterText.TextLineRenderer.Clip = false;

            _digitsPool.Add(counterText);

            var delimiter = counter.FindById<SceneObject>(@"Divider");

            counter.RemoveChild(delimiter);

            _delimitersPool.Add(delimiter);

            // The prize pool container is scaled and centred as a whole inside the Counter by
            // SetPrizePool.
            _prizePool = new SceneObject(counter.Game, counter.ContentManager);
            _prizePool.DrawOrder = int.MaxValue;
            counter.AddChild(_prizePool);

            var scene = _sceneResource.Find(@"Counter");

            _digitResource = scene.Find(_sceneResource, @"CounterText");
            _delimiterResource = scene.Find(_sceneResource, @"Divider");
            
            var progressBar = _sceneObject.FindById<SceneObject>(@"ProgressBar");

            _progress = new ContestProgress(progressBar.Model);

            _playersCount = _sceneObject.FindById<TextSceneObject>(@"PlayersCountText");

            // PlayersCountText may be absent from the scene, so every write to it checks for null.
            if (_playersCount != null)
                _playersCount.Text = string.Empty;

            _itemsPlace = _sceneObject.FindById<SceneObject>(@"ItemsPlace");
            // Disposes whatever the scene placed in ItemsPlace; the preloader added next is
            // removed by the first SwitchToState.
            _itemsPlace.RemoveAllChildren(ComponentRemoveMode.Dispose);

            var scenePreloaderResource = _contentManager.Load<SceneResource>(@"scenePreloader.object");
            var preloader = _sceneBuilder.BuildSceneObject<SceneObject>(@"root".Make(), scenePreloaderResource);

            _itemsPlace.AddChild(preloader);

            _currentSubPanelState = SubPanelState.None;
            _currentState = State.Loading;

            _moreButton.IsTouchable = _moreButton.Visible = false;
        }

        /// <summary>
        /// Clears ItemsPlace and disposes the old sub panel before building the new one, then
        /// attaches the new one's scene object and records the state.
        /// </summary>
        private void SwitchToState(State state)
        {
            _itemsPlace.RemoveAllChildren(ComponentRemoveMode.DisposeGraphicsResources);

            if (_subPanel != null)
                _subPanel.Dispose();

            switch (state)
            {
                case State.Threshold:
                {
                    var threshold = new ContestThresholdSubPanel(_sceneBuilder, _contentManager);
                    threshold.ThresholdPassed += OnThresholdPassed;
                    _subPanel = threshold;
                    break;
                }

                case State.Running:
                {
                    _subPanel = new ContestRunningSubPanel(_contentManager, _itemsPlace.Model.Size);
                    break;
                }

                case State.Login:
                {
                    _subPanel = new ContestLoginSubPanel(_sceneBuilder, _contentManager, EventHandler);
                    break;
                }
            }

            // Threshold and Running reveal the more button; Login leaves it hidden. No branch
            // hides it again.
            switch (state)
            {
                default:
                {
                    _moreButton.IsTouchable = _moreButton.Visible = true;
                    break;
                }

                case State.Loading:
                case State.Login:
                {
                    break;
                }
            }

            _itemsPlace.AddChild(_subPanel.SceneObject);

            _currentState = state;
        }

        /// <summary>
        /// Passes the stored _contestInfo to the new Running sub panel's Update, so it shows data
        /// without waiting for the next server update.
        /// </summary>
        private void OnThresholdPassed()
        {
            _soundManager.PlaySound(THRESHOLD_PASSED_SOUND, false);

            SwitchToState(State.Running);

            UpdateState(_contestInfo);
        }

        /// <summary>
        /// Returns the first pooled delimiter without a parent, or builds one from
        /// _delimiterResource and adds it to the pool.
        /// </summary>
        private SceneObject CreateDelimiter()
        {
            for (var i = 0; i < _delimitersPool.Count; ++i)
            {
                var delimiter = _delimitersPool[i];

                if (delimiter.Parent == null)
                    return delimiter;
            }

            var delimiterGameComponent = _sceneBuilder.BuildSceneObject<SceneObject>(_delimiterResource, _sceneResource);
            
            _delimitersPool.Add(delimiterGameComponent);

            return delimiterGameComponent;
        }

        /// <summary>
        /// Same reuse rule as CreateDelimiter. Clipping is switched off on new digits, as it is on
        /// the template.
        /// </summary>
        private TextSceneObject CreateDigit()
        {
            for (var i = 0; i < _digitsPool.Count; ++i)
            {
                var digit = _digitsPool[i];

                if (digit.Parent == null)
                    return digit;
            }

            var digitGameComponent = _sceneBuilder.BuildSceneObject<TextSceneObject>(_digitResource, _sceneResource);
           
            digitGameComponent.TextLineRenderer.Clip = false;

            _digitsPool.Add(digitGameComponent);

            return digitGameComponent;
        }

        /// <summary>
        /// Formats the jackpot with ToShortenedString(3, 1, "F1") behind a dollar sign and lays it
        /// out with the string overload.
        /// </summary>
        private void SetPrizePool(double jackpot)
        {
            SetPrizePool("$" + jackpot.ToShortenedString(3, 1, "F1"));
        }

        /// <summary>
        /// Lays out a delimiter, then a digit and a delimiter per character, left to right. For
        /// "$12" with delimiters 4 wide and glyphs 10, 8 and 8 wide, items start at 0, 4, 14, 18,
        /// 26, 30 and 38, ending at x = 42. In a parent 84 wide the scale clamps to 1 and the row
        /// is placed at 21; in a parent 30 wide the scale is about 0.71 and it is placed at 0.
        /// </summary>
        public void SetPrizePool(string pool)
        {
            // Detaching the previous characters frees them for CreateDigit and CreateDelimiter to
            // reuse below.
            _prizePool.RemoveAllChildren();

            var delimiter = CreateDelimiter();
            delimiter.Model.Position = new Vector2D(0f, delimiter.Model.Position.Y);
            var x = delimiter.Model.Size.Width;

            _prizePool.AddChild(delimiter);

            for (var i = 0; i < pool.Length; i++)
            {
                var character = pool[i];

                var digitGameComponent = CreateDigit();
                digitGameComponent.Text = character.ToString();
                // A zero horizontal origin makes Position the left edge, so x can be used as the
                // running offset.
                digitGameComponent.Model.Origin = new Vector2D(0f, digitGameComponent.Model.Origin.Y);

                // initialize model
                digitGameComponent.Initialize();

                // prepare bounds
                var digitWidth = digitGameComponent.TextLineRenderer.TextBounds.Width;

                // Reads the glyph width after Initialize and sets Size to it, so each next item
                // starts right after this glyph.
                digitGameComponent.Model.Position = new Vector2D(x, digitGameComponent.Model.Position.Y);

                digitGameComponent.Model.Size = new Size(digitWidth, digitGameComponent.Model.Size.Height);

                x += digitWidth;

                _prizePool.AddChild(digitGameComponent);

                delimiter = CreateDelimiter();
                delimiter.Model.Position = new Vector2D(x, delimiter.Model.Position.Y);
                x += delimiter.Model.Size.Width;
                _prizePool.AddChild(delimiter);
            }

            var sceneParent = _prizePool.SceneParent;

            // Scales the row to fit its parent, but never below half size and never above its
            // natural size.
            var scale = MathHelper.Clamp(sceneParent.Model.Size.Width / (float)x, .5f, 1f);

            var actualWidth = (int)(x * scale);

            _prizePool.Model.Scale = new Vector2D(scale, 1);
            _prizePool.Model.Position = new Vector2D((sceneParent.Model.Size.Width - actualWidth) / 2, 0);
        }

        private bool IsMoreOpened
        {
            get
            {
                return _panels.Parent != null;
            }
        }

        /// <summary>
        /// Opens or closes the overlay, always returning it to button view and collapsing every
        /// ranked entry.
        /// </summary>
        private void ToggleMore()
        {
            if (IsMoreOpened)
            {
                _sceneObject.RemoveChild(_panels);
            }
            else
            {
                _sceneObject.AddChild(_panels);
            }

            ToggleSubPanelState(SubPanelState.None);

            foreach (var climber in _contestInfo.Rank)
                climber.SetOpened(false);
        }

        private void HistoryOnClicked()
        {
            ToggleSubPanelState(SubPanelState.History);
        }

        private void RunningOnClicked()
        {
            ToggleSubPanelState(SubPanelState.Running);
        }

        private void Top3OnClicked()
        {
            ToggleSubPanelState(SubPanelState.Top3);
        }

        private void PrizesOnClicked()
        {
            ToggleSubPanelState(SubPanelState.Prizes);
        }

        /// <summary>
        /// Choosing the open list again closes it by recursing with None. For example, pressing
        /// Top3 twice posts Top3 and then None; the outer call still runs ShowInfo and posts the
        /// more button state once more. The more button shows OpenedLong only while the overlay is
        /// attached with a list open.
        /// </summary>
        private void ToggleSubPanelState(SubPanelState subPanelState)
        {
            if (_currentSubPanelState != subPanelState)
            {
                _panels.PostStateMachineEvent(subPanelState);

                _currentSubPanelState = subPanelState;
            }
            else if (subPanelState != SubPanelState.None)
            {
                ToggleSubPanelState(SubPanelState.None);
            }

            if (_currentSubPanelState != SubPanelState.None)
            {
                OnShow(_currentSubPanelState);
            }
            else
            {
                ShowInfo();
            }

            if (IsMoreOpened)
            {
                _moreButton.PostStateMachineEvent(_currentSubPanelState != SubPanelState.None
                    ? MoreButtonState.OpenedLong
                    : MoreButtonState.Opened);
            }
            else
            {
                _moreButton.PostStateMachineEvent(MoreButtonState.Closed);
            }
        }

        private void InitPrizes()
        {
            _prizesBinding = new ContestPrizesBinding(_contentManager);

            var itemPlace = _sceneObject.FindById<SceneObject>(@"AllPrizesItemPlace");
            _prizesList = UIUtils.CreateList(_prizesBinding, itemPlace.Model.Size, 1);
            _prizesList.DrawOrder = int.MaxValue;
            itemPlace.AddChild(_prizesList);
        }

        /// <summary>
        /// The temporary item view is built and initialized only to copy its DrawOrder onto the
        /// list; the using block disposes it.
        /// </summary>
        private void InitTop3()
        {
            using (var itemView = new ContestTop3Item(_contentManager))
            {
                itemView.Initialize();

                _top3Binding = new ContestTop3Binding(_contentManager);
                
                var itemPlace = _sceneObject.FindById<SceneObject>(@"Top3ItemPlace");
                _top3List = UIUtils.CreateList(_top3Binding, itemPlace.Model.Size, 1);
                _top3List.DrawOrder = itemView.SceneObject.DrawOrder;
                itemPlace.AddChild(_top3List);

                _onlineText = _sceneObject.FindById<TextSceneObject>(@"PlayersOnlineText");
            }
        }

        private void InitRunning()
        {
            _runningBinding = new ContestRunningBinding(_contentManager);

            var itemPlace = _sceneObject.FindById<SceneObject>(@"ExpandRunningItemPlace");
            _running = UIUtils.CreateList(_runningBinding, itemPlace.Model.Size, 1);
            _running.DrawOrder = int.MaxValue;
            itemPlace.AddChild(_running);
        }

        private void InitHistory()
        {
            _historyBinding = new ContestHistoryBinding(_contentManager);
            
            var itemPlace = _sceneObject.FindById<SceneObject>(@"WinHistoryItemPlace");
            _history = UIUtils.CreateList(_historyBinding, itemPlace.Model.Size, 1);
            itemPlace.AddChild(_history);
        }

        /// <summary>
        /// Builds the chosen list on first show, then fills it with the stored contest data.
        /// </summary>
        private void OnShow(SubPanelState currentSubPanelState)
        {
            if (currentSubPanelState == SubPanelState.Prizes && _prizesList == null)
            {
                InitPrizes();
            }
            else if (currentSubPanelState == SubPanelState.Top3 && _top3List == null)
            {
                InitTop3();
            }
            else if (currentSubPanelState == SubPanelState.Running && _running == null)
            {
                InitRunning();
            }
            else if (currentSubPanelState == SubPanelState.History && _history == null)
            {
                InitHistory();
            }

            UpdateModels(_contestInfo);
        }

        /// <summary>
        /// Refreshes only the list that is currently open and already built. Because the method is
        /// async void, the code before the History await runs synchronously and the rest runs
        /// later, without the caller waiting.
        /// </summary>
        private async void UpdateModels(ContestInfo info)
        {
            if (_currentSubPanelState == SubPanelState.None)
                return;

            if (_currentSubPanelState == SubPanelState.Prizes && _prizesList != null)
            {
                var dataModel = new SimpleListModel<double>(info.Dto.prizesDistribution);
                _prizesList.DataModel = dataModel;

                ShowInfo();
            }
            else if (_currentSubPanelState == SubPanelState.Top3 && _top3List != null)
            {
                var dataModel = new SimpleListModel<ContestTop3ItemData>(info.Top3);
                _top3List.DataModel = dataModel;

                // The online count shown here is the number of players past the eligibility
                // threshold.
                _onlineText.Text = info.Dto.clientContestInfoDto.passedEligibilityThreshold.ToCommaSeparatedString() + " players online";

                ShowInfo();
            }
            else if (_currentSubPanelState == SubPanelState.Running && _running != null)
            {
                var list = info.Running;
                var dataModel = new SimpleListModel<ContestRunningItemData>(list);
                _running.DataModel = dataModel;

                // An empty running list shows a two-line message instead of clearing the info
                // text.
                if (list.Count == 0)
                {
                    ShowInfo("YOU ARE CURRENTLY", "ONLY PLAYING THIS CONTEST");
                }
                else
                {
                    ShowInfo();
                }
            }
            else if (_currentSubPanelState == SubPanelState.History && _history != null)
            {
                try
                {
                    // The placeholder stays up unless the awaited history has entries; any
                    // exception from the history task is swallowed, which leaves the placeholder
                    // showing.
                    ShowInfo("KEEP PLAYING", "AND COME BACK HERE", "TO SEE ALL YOUR WINS");

                    var list = await info.History;

                    var dataModel = new SimpleListModel<ContestWinningHistoryItemData>(list);
                    _history.DataModel = dataModel;

                    if (list.Count > 0)
                    {
                        ShowInfo();
                    }
                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Seeds the countdown, duration, prize pool and player count from the contest list entry,
        /// before any ContestInfo arrives.
        /// </summary>
        public override void Init(ContestUserListDto dto)
        {
            _ttf = dto.contestListEntity.ttf;
            _duration = dto.contestListEntity.duration;

            SetPrizePool(dto.contestListEntity.jackpot);

            if (_playersCount != null)
                _playersCount.Text = dto.contestListEntity.passedEligibilityThreshold.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Picks the sub panel. Login applies to a standalone client when standalone contests are
        /// unavailable: the feature is off, settings are missing, availableInSa is false, or this
        /// client type is not listed. Otherwise Threshold applies below eligibilityTh, with points
        /// taken as 0 when userInfoDto is null. With a threshold of 500 and 320 points, Threshold
        /// is chosen.
        /// </summary>
        private void Init(ContestInfo dto)
        {
            var points = dto.Dto.userInfoDto != null ? dto.Dto.userInfoDto.value : 0;

            if (dto.StandAlone 
                && (!_featuresChecker.IsEnabled(FeatureType.SaContests) || ContestsSettings == null || !ContestsSettings.availableInSa || ContestsSettings.availableClientTypes == null || !ContestsSettings.availableClientTypes.Contains((int)_deviceInfo.StandaloneClientType)))
            {
                SwitchToState(State.Login);
            }
            else if (points < dto.Dto.clientContestInfoDto.eligibilityTh)
            {
                SwitchToState(State.Threshold);
            }
            else
            {
                SwitchToState(State.Running);
            }

            _subPanel.Init(dto);
        }

        private void UpdateState(ContestInfo dto)
        {
            _subPanel.Update(dto);
        }

        /// <summary>
        /// Order matters: _contestInfo is stored before Init so later sub panel actions see it.
        /// After the first call the countdown keeps the smaller value, so it never jumps back up; a
        /// local 60000 against a server 61000 stays 60000, while a server 58000 replaces it.
        /// </summary>
        public override void Update(ContestInfo dto)
        {
            _contestInfo = dto;

            SetPrizePool(dto.Dto.clientContestInfoDto.jackpot);

            if (_playersCount != null)
                _playersCount.Text = dto.Dto.clientContestInfoDto.passedEligibilityThreshold.ToCommaSeparatedString();

            if (_currentState == State.Loading)
            {
                _ttf = dto.Dto.clientContestInfoDto.ttf;
                Init(dto);
            }
            else
            {
                _ttf = Math.Min(_ttf, dto.Dto.clientContestInfoDto.ttf);
            }

            UpdateState(dto);

            UpdateModels(dto);
        }
        
        /// <summary>
        /// Only a change of whole seconds redraws. For example, 5999.5 ms gives 5 and 4999 ms gives
        /// 4. Once _ttf is at or below zero, seconds stays 0 and nothing more is redrawn. With
        /// 30000 ms left of 120000, progress is 0.75.
        /// </summary>
        public override void Update(GameTime time)
        {
            // NOTE: do not use framecount, frame rate is different for various framerates
            _ttf -= time.ElapsedTime.TotalMilliseconds;

            var seconds = _ttf > 0 ? (long)(_ttf * 0.001) : 0;

            if (_lastTtf != seconds)
            {
                _time.Text = _ttf.ToTimeString();

                _lastTtf = seconds;

                var progress = 1 - (_ttf / _duration);

                _progress.Update(progress);
            }
        }

        /// <summary>
        /// Closing the panel also closes an open overlay, which resets it to button view.
        /// </summary>
        public override void Close()
        {
            base.Close();

            if (IsMoreOpened)
                ToggleMore();
        }

        /// <summary>
        /// The first back press closes an open list, the next closes the overlay; both consume the
        /// press, and only with the overlay closed does the base class handle it.
        /// </summary>
        public override bool HandleBack()
        {
            if (IsMoreOpened)
            {
                if (_currentSubPanelState != SubPanelState.None)
                {
                    ToggleSubPanelState(SubPanelState.None);
                }
                else
                {
                    ToggleMore();
                }

                return true;
            }

            return base.HandleBack();
        }

        /// <summary>
        /// Fills InfoText0, InfoText1 and so on, found by breadth-first search in the overlay,
        /// until a number is missing. Extra texts are blanked, so ShowInfo("A", "B") over three
        /// texts gives "A", "B" and an empty line, and a call with no arguments clears them all.
        /// </summary>
        private void ShowInfo(params string[] lines)
        {
            for (var i = 0;; ++i)
            {
                var infoText = _panels.BFSearch<TextSceneObject>(string.Format("InfoText{0}", i).Make());
                if (infoText == null)
                {
                    break;
                }

                infoText.Text = i < lines.Length ? lines[i] : string.Empty;
            }
        }
    }
}
