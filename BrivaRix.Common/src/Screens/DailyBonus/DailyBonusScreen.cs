/*
 * Drives the daily bonus wheel screen. It resolves named scene objects, fills the wheel sectors
 * from server segments and lets the player spin once. It then stops the wheel on the winning
 * segment and shows a score bar whose collect checkbox raises BonusCollected. The usual order is
 * InitializeComponents, OnInitialized, Show, a spin click, then FinishWithSegment. The spin click
 * creates the RotationController and records the start time, and FinishWithSegment depends on
 * both. The rotation advances only through Update. Dispose sets the shared _isCanceled flag, which
 * every async path checks after its awaits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BrivaRix.Common.FeaturesChecker;
using BrivaRix.Common.Screens.Popups;
using BrivaRix.Common.Stages.Lobby.DailyBonus;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Content;
using Evtero.Events;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;
using Slots.Common.Lobby.Model.Bonus;
using Slots.Common.Lobby.Model.UserInfo;
using Slots.Common.Utils;
using XLog;

namespace BrivaRix.Common.Screens.DailyBonus
{
    /// <summary>
    /// The scene path in the attribute is the same folder and file that the first constructor
    /// passes to the base class through SceneFolder and SceneName.
    /// </summary>
    [SceneResource("DailyBonus/BonusWheel/scene.object", ScreenConstructor.SharedCM)]
    public class DailyBonusScreen : Screen
    {
        /// <summary>
        /// This is the shortest spin FinishWithSegment allows. If the result arrives 1.2 seconds
        /// after the spin started, it waits another 3.8 seconds before stopping the wheel.
        /// </summary>
        private readonly TimeSpan _minimumRotationDuration = TimeSpan.FromSeconds(5);

        /// <summary>
        /// Each event starts as an empty delegate so it can be raised without a null check. Dispose
        /// sets them all to null together with _isCanceled, which is why async continuations test
        /// _isCanceled before raising one.
        /// </summary>
        public event Action<bool> BonusCollected = collectedWithSharing => { };
        public event Action Canceled = () => { };
        public event Action SpinBtnClicked = () => { };
        public event Action GetMoreBtnClicked = () => { };

        private static readonly Logger Log = LogManager.Default.GetLogger(typeof(DailyBonusScreen).Name);

        /// <summary>
        /// A new controller is created on every spin click and stays null until the first one.
        /// Update skips a null controller, but FinishWithSegment uses it directly, so it must only
        /// run after a spin has started.
        /// </summary>
        private RotationController _rotationController;
        /// <summary>
        /// Set from the wall clock when the spin starts, then compared against
        /// _minimumRotationDuration in FinishWithSegment.
        /// </summary>
        private DateTime _spinStartTime;
        /// <summary>
        /// Only Dispose sets this. Show, CollectCheckboxOnClicked and FinishWithSegment check it
        /// after their awaits so they stop touching the scene once the screen is disposed.
        /// </summary>
        private bool _isCanceled;
        /// <summary>
        /// Used only to preset the share checkbox. The value reported with BonusCollected is the
        /// checkbox state at the moment of collection, so the player can change it.
        /// </summary>
        private readonly bool _isSharingEnabled;
        /// <summary>
        /// Show assigns this list and reorders it in place. After that, list index i is the wheel
        /// sector i that FinishWithSegment passes to StopAsync.
        /// </summary>
        private List<DailyBonusSegment> _dailyBonusSegments;

        private const string SceneFolder = "DailyBonus/BonusWheel";
        private const string SceneName = "scene.object";
        private const string FRIENDS_TEXT_STATE = "F_txt";
        private const string FRIENDS_BTN_STATE = "F_btn";
        private const string HOUSE_BONUS_STATE = "houseBonus";
        /// <summary>
        /// Consulted once in OnInitialized to decide whether the house bonus button accepts touches
        /// and gets its click handler.
        /// </summary>
        private readonly IFeaturesChecker _featureChecker;

        /// <summary>
        /// These references are filled by InitializeComponents from the scene tree by id. Each
        /// field name mirrors the id it is looked up by.
        /// </summary>
        protected SceneObject _scoreBarStates;
        protected SceneObject _multiplierBarState;
        protected SceneObject _wheelStates;
        protected SceneObject _coinsAnim;
        protected SceneObject _scoreBar;
        protected SceneObject _sunAnim;
        protected SceneObject _multiplierBar;
        protected SceneObject _wheel;
        protected CheckBox _collectCheckbox;
        protected SceneObject _totalScore;
        protected SceneObject _multiplierBonus;
        protected SceneObject _friendsBonus;
        protected SceneObject _dailyBonus;
        protected CheckBox _shareCheckbox;
        protected SceneObject _houseBonusHint;
        protected Button _houseBonusBtn;
        protected SceneObject _dayPanel;
        protected SceneObject _biggerIsBetterIndicator;
        protected SceneObject _soundLug;
        protected SceneObject _arrow;
        protected SceneObject _lug;
        protected SceneObject _lightsInterior;
        protected Button _spinButton;
        protected SceneObject _sectors;
        protected SceneObject _winParticles;
        protected SceneObject _background;
        protected TextSceneObject _totalText;
        protected TextSceneObject _multiplierTxt;
        protected TextSceneObject _xTxt;
        protected TextSceneObject _friendsTxt;
        protected Button _btn_getmore;
        protected TextSceneObject _dailyTxt;
        protected TextSceneObject _houseBonusPercent;
        protected TextSceneObject _houseBonusTxt;
        protected SceneObject _sectorDay5;
        protected SceneObject _blinkingSector;
        protected TextSceneObject _sector6;
        protected TextSceneObject _sector14;
        protected TextSceneObject _sector13;
        protected TextSceneObject _sector12;
        protected TextSceneObject _sector11;
        protected TextSceneObject _sector10;
        protected TextSceneObject _sector9;
        protected TextSceneObject _sector8;
        protected TextSceneObject _sector7;
        protected TextSceneObject _sector5;
        protected TextSceneObject _sector4;
        protected TextSceneObject _sector3;
        protected TextSceneObject _sector2;
        protected TextSceneObject _sector1;
        protected TextSceneObject _sector0;
        protected TextSceneObject _btnName;
        protected TextSceneObject _sectorDay5MultiplierTxt;

        /// <summary>
        /// Reads and writes the visibility of the BiggerIsBetterIndicator object found under the
        /// wheel.
        /// </summary>
        public bool BibIndicatorVisible
        {
            get { return _biggerIsBetterIndicator.Visible; }
            set { _biggerIsBetterIndicator.Visible = value; }
        }

        /// <summary>
        /// Loads the scene from SceneFolder and SceneName through the hierarchic content manager.
        /// This is the only constructor that sets the feature checker and the sharing flag.
        /// </summary>
        public DailyBonusScreen(IHierarchicContentManager commonContentManager, IFeaturesChecker featureChecker, bool isSharingEnabled)
            : base(SceneFolder, SceneName, commonContentManager)
        {
            _featureChecker = featureChecker;
            _isSharingEnabled = isSharingEnabled;
        }

        public DailyBonusScreen()
        {
        }

        /// <summary>
        /// Passes only the scene file name and the given content manager to the base constructor.
        /// </summary>
        public DailyBonusScreen(IContentManager contentManager)
            : base(contentManager, SceneName)
        {
        }

        /// <summary>
        /// The spin button is made untouchable here and becomes touchable again only at the end of
        /// Show, so the wheel can't be spun before the sectors are filled.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();

            _spinButton.Clicked += OnSpinButtonClicked;
            _spinButton.IsTouchable = false;

            _collectCheckbox.Clicked += CollectCheckboxOnClicked;

            // When the feature is off, no click handler is attached to the house bonus button, so
            // pressing it never shows the hint.
            if (_featureChecker.IsEnabled(FeatureType.HouseBonus))
            {
                _houseBonusBtn.IsTouchable = true;
                _houseBonusBtn.Clicked += HouseBonusOnClicked;
            }

            // On this device both bars are scaled to 90 percent. The multiplier bar is moved 47
            // units along X, and the score bar 57 units along X and 60 along Y, relative to their
            // loaded positions.
            if (Static.DeviceScreen.IsNexus9)
            {
                _multiplierBarState.Model.Scale = new Vector2D(0.9f, 0.9f);
                _multiplierBarState.Model.Position = new Vector2D(
                    _multiplierBarState.Model.Position.X + 47,
                    _multiplierBarState.Model.Position.Y);
                _scoreBarStates.Model.Scale = new Vector2D(0.9f, 0.9f);
                _scoreBarStates.Model.Position = new Vector2D(
                    _scoreBarStates.Model.Position.X +57,
                    _scoreBarStates.Model.Position.Y + 60);
            }

            // Presets the share checkbox from the constructor flag. With the other constructors
            // this flag keeps its default false.
            _shareCheckbox.Down = _isSharingEnabled;
            Log.Debug($"Initialized Position={_sceneObject.Model.Position}, Origin={_sceneObject.Model.Origin}");
        }

        protected override bool PreserveAspectRation
        {
            get { return true; }
        }

        /// <summary>
        /// Setting _isCanceled makes any pending Show, FinishWithSegment or collect handler return
        /// after its current await. Nulling the events drops every subscriber.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            _isCanceled = true;

            BonusCollected = null;
            Canceled = null;
            SpinBtnClicked = null;
            GetMoreBtnClicked = null;
        }

        /// <summary>
        /// The checkbox is disabled first so a second tap can't collect twice. The coin animation
        /// is started without waiting, but BonusCollected is raised only after the sun animation
        /// finishes, and it reports the share checkbox state read at that point.
        /// </summary>
        private async void CollectCheckboxOnClicked()
        {
            _collectCheckbox.IsTouchable = false;

            _coinsAnim.PostStateMachineEvent("show");

            await _sunAnim.PostStateMachineEventAsync("show");

            if (_isCanceled)
            {
                return;
            }

            BonusCollected(_shareCheckbox.Down);
        }

        /// <summary>
        /// The button is disabled on its first press, so the hint is shown at most once per screen.
        /// </summary>
        private void HouseBonusOnClicked()
        {
            _houseBonusBtn.IsTouchable = false;

            _houseBonusHint.PostStateMachineEvent("show");
        }

        /// <summary>
        /// A friends count of -1 switches the friends panel to its button state and hooks that
        /// button to GetMoreBtnClicked. Values are then written through SetScoreBarValues, and the
        /// bar is raised last.
        /// </summary>
        public void ShowScoreBar(long dailyBonusAmount, long friendsBonusAmount, long friendsCount,
                long houseBonusAmount, long housePercent, int multipler, long totalWinAmount)
        {
            _houseBonusBtn.PostStateMachineEvent(HOUSE_BONUS_STATE);

            _dailyTxt.Text = dailyBonusAmount.ToCommaSeparatedString();

            if (friendsCount == -1)
            {
                _friendsBonus.PostStateMachineEventAsync(FRIENDS_BTN_STATE);
                var btn = _friendsBonus.FindById<Button>("btn_getmore");

                if (btn != null)
                {
                    // Adding the event field's current delegate attaches the handlers subscribed
                    // at this moment. Handlers added to GetMoreBtnClicked afterwards are not
                    // reached through this button.
                    btn.Clicked += GetMoreBtnClicked;
                }
            }

            SetScoreBarValues(dailyBonusAmount, friendsBonusAmount, friendsCount, 
                houseBonusAmount, housePercent, multipler, totalWinAmount);

            Log.Debug($"Showing, Position={_sceneObject.Model.Position}, Origin={_sceneObject.Model.Origin}");

            // A multiplier of 1 posts "score_bar_up", while 3 posts "score_bar_multiplier_up", so
            // the multiplier part of the bar is shown only when it changes the total.
            _scoreBarStates.PostStateMachineEvent(multipler > 1 ? "score_bar_multiplier_up" : "score_bar_up");
        }

        /// <summary>
        /// Writes the score bar texts without posting the bar's show animation. The friends amount
        /// and its text state are written only for a count of zero or more, so a negative count
        /// leaves that panel as ShowScoreBar set it. House, multiplier, total and percent are
        /// always written.
        /// </summary>
        public void SetScoreBarValues(long dailyBonusAmount, long friendsBonusAmount, long friendsCount,
                long houseBonusAmount, long housePercent, int multipler, long totalWinAmount)
        {
            if (friendsCount >= 0)
            {
                _friendsTxt.Text = friendsBonusAmount.ToCommaSeparatedString();
                _friendsBonus.PostStateMachineEventAsync(FRIENDS_TEXT_STATE);
            }

            _houseBonusTxt.Text = houseBonusAmount.ToCommaSeparatedString();
            _multiplierTxt.Text = multipler.ToString();
            _totalText.Text = totalWinAmount.ToCommaSeparatedString();
            _houseBonusPercent.Text = (housePercent).ToCommaSeparatedString();
        }


        /// <summary>
        /// Forwards game time to the rotation controller, which is the only thing advancing the
        /// wheel. After disposal, updates stop reaching it.
        /// </summary>
        public void Update(GameTime time)
        {
            if (_isCanceled) return;

            if (_rotationController != null)
            {
                _rotationController.Update(time);
            }
        }

        /// <summary>
        /// Waits out the rest of the minimum spin, finds the winning segment's position in the
        /// reordered list, stops the wheel there, and then plays the win effects and shows the
        /// score bar.
        /// </summary>
        public async Task FinishWithSegment(DailyBonusWinInfo winInfo)
        {
            var spinDuration = DateTime.Now - _spinStartTime;
            if (spinDuration < _minimumRotationDuration)
            {
                await GameTimer.Wait(_minimumRotationDuration - spinDuration);
            }
            // First throws if no segment has winInfo.SegmentId. The index is taken from the list
            // Show reordered, so it names the sector as placed on the wheel.
            var segmentIndex = _dailyBonusSegments.IndexOf(_dailyBonusSegments.First(i => i.id == winInfo.SegmentId));
            await _rotationController.StopAsync(segmentIndex);
            // StopAsync may finish after the screen was disposed, so the win effects are skipped
            // in that case.
            if (_isCanceled) return;

            Log.Debug("FinishWithSegment, StopAsync completed");

            _lightsInterior.PostStateMachineEvent("win");
            _blinkingSector.PostStateMachineEvent("start_blink");
            _winParticles.PostStateMachineEvent("win");

            ShowScoreBar(winInfo.DailyBonusAmount, winInfo.FriendsBonusAmount, winInfo.FriendsCount, 
                winInfo.HouseBonusAmount, winInfo.HousePercent, winInfo.Multiplier,
                winInfo.TotalWinAmount);
        }

        /// <summary>
        /// Only raises Canceled, leaving the reaction to the owner, and returns true.
        /// </summary>
        public override bool OnNavigateBack()
        {
            Canceled();
            return true;
        }

        /// <summary>
        /// dailyBonusCounter is treated as zero-based. A counter of 0 selects "day1", and a counter
        /// of 4 selects "day5" and the pink background. The segments are reordered so the largest
        /// win sits at index 6, the sectors are labelled, and two timed waits then bring in the
        /// arrow and the multiplier bar before spinning is allowed.
        /// </summary>
        public async void Show(DailyBonusInfoResponse dailyBonusInfo, UserInfo userInfo)
        {
            _dailyBonusSegments = dailyBonusInfo.segments;

            var dayName = $"day{userInfo.dailyBonusCounter + 1}";

            _background.PostStateMachineEvent(userInfo.dailyBonusCounter == 4 ? "pink" : "blue");
            _sectorDay5MultiplierTxt.Text = userInfo.dailyBonusMultiplier.ToString();
            _multiplierBar.PostStateMachineEvent(dayName);
            _wheelStates.PostStateMachineEvent("wheel_show");

            var winAmounts = _dailyBonusSegments.Select(x => x.winAmount).ToList();
            // Max throws on an empty list. With equal maximums, IndexOf picks the first one.
            int maxValueIndex = winAmounts.IndexOf(winAmounts.Max());

            // Swaps the largest amount into slot 6, in both the amount list and the segment list.
            // For amounts [10, 50, 20, 5, 8, 12, 30] the max is at 1, giving [10, 30, 20, 5, 8,
            // 12, 50]. If the max is already at 6 the swap changes nothing. Index 6 requires at
            // least seven segments.
            DailyBonusSegment maxSegment = _dailyBonusSegments[maxValueIndex];
            winAmounts[maxValueIndex] = _dailyBonusSegments[6].winAmount;
            winAmounts[6] = maxSegment.winAmount;

            _dailyBonusSegments[maxValueIndex] = _dailyBonusSegments[6];
            _dailyBonusSegments[6] = maxSegment;

            // Sectors are looked up by the name "sector" plus the index, not through the _sectorN
            // fields. The scene therefore needs a sector object for every segment index.
            for (var i = 0; i < winAmounts.Count; i++)
            {
                var sector = _sectors.FindById<TextSceneObject>(FastString.Make("sector" + i));
                sector.Text = _dailyBonusSegments[i].winAmount.ToShortenedString();
            }

            await GameTimer.Wait(500);

            // Checked after each wait so a screen closed during the intro doesn't keep posting
            // animation events.
            if (_isCanceled) return;

            _arrow.PostStateMachineEvent("arrow_appearance");

            await GameTimer.Wait(1800);
            if (_isCanceled) return;

            _multiplierBarState.PostStateMachineEvent("bar_up");
            // Enabling the spin button is the last step of the intro, matching the lock placed in
            // OnInitialized.
            _spinButton.IsTouchable = true;
        }

        /// <summary>
        /// Disables the button so only one spin is possible per screen. It then builds a controller
        /// that rotates the sectors, lug and blinking sector objects, and records the start time
        /// that FinishWithSegment measures the minimum spin from.
        /// </summary>
        private void OnSpinButtonClicked()
        {
            _spinButton.IsTouchable = false;

            _rotationController = new RotationController(new SceneObjectRotateableAdapter(_sectors), new SceneObjectRotateableAdapter(_lug), new SceneObjectRotateableAdapter(_blinkingSector));
            // Each time the controller reports a lug collision, the lug sound event is posted.
            _rotationController.CollidedWithLug += _rotationController_OnCollidedWithLug;
            _rotationController.Start();
            _spinStartTime = DateTime.Now;

            _arrow.PostStateMachineEvent("arrow_hide");
            _multiplierBarState.PostStateMachineEvent("bar_down");
            _spinButton.PostStateMachineEvent("anim");

            // Raised after the rotation has started, so a handler that calls FinishWithSegment
            // finds the controller and start time already set.
            SpinBtnClicked();
        }

        private void _rotationController_OnCollidedWithLug()
        {
            _soundLug.PostStateMachineEvent("on_sound");
        }

        /// <summary>
        /// Each public helper from here on posts one fixed event name straight to one child's state
        /// machine, letting the outside drive any single animation state by hand.
        /// </summary>
        public void ScoreBarStates_ScoreBarHide()
        {
            _scoreBarStates.StateMachine.PostEvent(new ParamEvent<FastString>("score_bar_hide"));
        }

        public void ScoreBarStates_ScoreBarUp()
        {
            _scoreBarStates.StateMachine.PostEvent(new ParamEvent<FastString>("score_bar_up"));
        }

        public void ScoreBarStates_ScoreBarMultiplierUp()
        {
            _scoreBarStates.StateMachine.PostEvent(new ParamEvent<FastString>("score_bar_multiplier_up"));
        }

        public void CoinsAnim_Hide()
        {
            _coinsAnim.StateMachine.PostEvent(new ParamEvent<FastString>("hide"));
        }

        public void CoinsAnim_Show()
        {
            _coinsAnim.StateMachine.PostEvent(new ParamEvent<FastString>("show"));
        }

        public void CollectCheckbox_Up()
        {
            _collectCheckbox.StateMachine.PostEvent(new ParamEvent<FastString>("up"));
        }

        public void CollectCheckbox_Dis()
        {
            _collectCheckbox.StateMachine.PostEvent(new ParamEvent<FastString>("dis"));
        }

        public void FriendsBonus_FTxt()
        {
            _friendsBonus.StateMachine.PostEvent(new ParamEvent<FastString>(FRIENDS_TEXT_STATE));
        }

        public void FriendsBonus_FBtn()
        {
            _friendsBonus.StateMachine.PostEvent(new ParamEvent<FastString>(FRIENDS_BTN_STATE));
        }

        public void HouseBonusHint_Default()
        {
            _houseBonusHint.StateMachine.PostEvent(new ParamEvent<FastString>("default"));
        }

        public void HouseBonusHint_Show()
        {
            _houseBonusHint.StateMachine.PostEvent(new ParamEvent<FastString>("show"));
        }

        public void HouseBonusBtn_HouseBonus()
        {
            _houseBonusBtn.StateMachine.PostEvent(new ParamEvent<FastString>(HOUSE_BONUS_STATE));
        }

        public void HouseBonusBtn_Up()
        {
            _houseBonusBtn.StateMachine.PostEvent(new ParamEvent<FastString>("up"));
        }

        public void SunAnim_Hide()
        {
            _sunAnim.StateMachine.PostEvent(new ParamEvent<FastString>("hide"));
        }

        public void SunAnim_Show()
        {
            _sunAnim.StateMachine.PostEvent(new ParamEvent<FastString>("show"));
        }

        public void MultiplierBarState_BarHide()
        {
            _multiplierBarState.StateMachine.PostEvent(new ParamEvent<FastString>("bar_hide"));
        }

        public void MultiplierBarState_BarDown()
        {
            _multiplierBarState.StateMachine.PostEvent(new ParamEvent<FastString>("bar_down"));
        }

        public void MultiplierBarState_BarUp()
        {
            _multiplierBarState.StateMachine.PostEvent(new ParamEvent<FastString>("bar_up"));
        }

        /// <summary>
        /// The day events select which day is highlighted on the multiplier bar. Show picks the
        /// same names from the bonus counter.
        /// </summary>
        public void MultiplierBar_Day4()
        {
            _multiplierBar.StateMachine.PostEvent(new ParamEvent<FastString>("day4"));
        }

        public void MultiplierBar_Day5()
        {
            _multiplierBar.StateMachine.PostEvent(new ParamEvent<FastString>("day5"));
        }

        public void MultiplierBar_Day2()
        {
            _multiplierBar.StateMachine.PostEvent(new ParamEvent<FastString>("day2"));
        }

        public void MultiplierBar_Day3()
        {
            _multiplierBar.StateMachine.PostEvent(new ParamEvent<FastString>("day3"));
        }

        public void MultiplierBar_Day1()
        {
            _multiplierBar.StateMachine.PostEvent(new ParamEvent<FastString>("day1"));
        }

        public void WheelStates_WheelShow()
        {
            _wheelStates.StateMachine.PostEvent(new ParamEvent<FastString>("wheel_show"));
        }

        public void WheelStates_WheelHide()
        {
            _wheelStates.StateMachine.PostEvent(new ParamEvent<FastString>("wheel_hide"));
        }

        public void SoundLug_OnSound()
        {
            _soundLug.StateMachine.PostEvent(new ParamEvent<FastString>("on_sound"));
        }

        public void SoundLug_OffSound()
        {
            _soundLug.StateMachine.PostEvent(new ParamEvent<FastString>("off_sound"));
        }

        public void Arrow_ArrowAppearance()
        {
            _arrow.StateMachine.PostEvent(new ParamEvent<FastString>("arrow_appearance"));
        }

        public void Arrow_ArrowHide()
        {
            _arrow.StateMachine.PostEvent(new ParamEvent<FastString>("arrow_hide"));
        }

        public void LightsInterior_Default()
        {
            _lightsInterior.StateMachine.PostEvent(new ParamEvent<FastString>("default"));
        }

        public void LightsInterior_Win()
        {
            _lightsInterior.StateMachine.PostEvent(new ParamEvent<FastString>("win"));
        }

        public void SpinButton_Anim()
        {
            _spinButton.StateMachine.PostEvent(new ParamEvent<FastString>("anim"));
        }

        public void SpinButton_Up()
        {
            _spinButton.StateMachine.PostEvent(new ParamEvent<FastString>("up"));
        }

        public void BlinkingSector_StartBlink()
        {
            _blinkingSector.StateMachine.PostEvent(new ParamEvent<FastString>("start_blink"));
        }

        public void BlinkingSector_Hide()
        {
            _blinkingSector.StateMachine.PostEvent(new ParamEvent<FastString>("hide"));
        }

        public void WinParticles_Default()
        {
            _winParticles.StateMachine.PostEvent(new ParamEvent<FastString>("default"));
        }

        public void WinParticles_Win()
        {
            _winParticles.StateMachine.PostEvent(new ParamEvent<FastString>("win"));
        }

        /// <summary>
        /// Blue and pink are the two background states Show chooses from, with pink used only when
        /// the counter is 4.
        /// </summary>
        public void Background_Blue()
        {
            _background.StateMachine.PostEvent(new ParamEvent<FastString>("blue"));
        }

        public void Background_Pink()
        {
            _background.StateMachine.PostEvent(new ParamEvent<FastString>("pink"));
        }

        /// <summary>
        /// Parents must be resolved before their children, because each lookup searches inside an
        /// already found object. For example, ScoreBar is found before CollectCheckbox. The base
        /// implementation runs after every field is set.
        /// </summary>
        protected override void InitializeComponents()
        {
            _scoreBarStates = _sceneObject.FindById<SceneObject>("ScoreBarStates");
            _multiplierBarState = _sceneObject.FindById<SceneObject>("MultiplierBarState");
            _wheelStates = _sceneObject.FindById<SceneObject>("WheelStates");
            _coinsAnim = _scoreBarStates.FindById<SceneObject>("CoinsAnim");
            _scoreBar = _scoreBarStates.FindById<SceneObject>("ScoreBar");
            _sunAnim = _scoreBarStates.FindById<SceneObject>("SunAnim");
            _multiplierBar = _multiplierBarState.FindById<SceneObject>("MultiplierBar");
            _wheel = _wheelStates.FindById<SceneObject>("Wheel");
            _collectCheckbox = _scoreBar.FindById<CheckBox>("CollectCheckbox");
            _totalScore = _scoreBar.FindById<SceneObject>("TotalScore");
            _multiplierBonus = _scoreBar.FindById<SceneObject>("MultiplierBonus");
            _friendsBonus = _scoreBar.FindById<SceneObject>("FriendsBonus");
            _dailyBonus = _scoreBar.FindById<SceneObject>("DailyBonus");
            _shareCheckbox = _scoreBar.FindById<CheckBox>("ShareCheckbox");
            _houseBonusHint = _scoreBar.FindById<SceneObject>("HouseBonusHint");
            _houseBonusBtn = _scoreBar.FindById<Button>("HouseBonusBtn");
            _dayPanel = _multiplierBar.FindById<SceneObject>("DayPanel");
            _biggerIsBetterIndicator = _wheel.FindById<SceneObject>("BiggerIsBetterIndicator");
            _soundLug = _wheel.FindById<SceneObject>("SoundLug");
            _arrow = _wheel.FindById<SceneObject>("Arrow");
            _lug = _wheel.FindById<SceneObject>("Lug");
            _lightsInterior = _wheel.FindById<SceneObject>("LightsInterior");
            _spinButton = _wheel.FindById<Button>("SpinButton");
            _sectors = _wheel.FindById<SceneObject>("Sectors");
            _winParticles = _wheel.FindById<SceneObject>("WinParticles");
            _background = _wheel.FindById<SceneObject>("Background");
            _totalText = _totalScore.FindById<TextSceneObject>("TotalText");
            _multiplierTxt = _multiplierBonus.FindById<TextSceneObject>("MultiplierTxt");
            _xTxt = _multiplierBonus.FindById<TextSceneObject>("XTxt");
            _friendsTxt = _friendsBonus.FindById<TextSceneObject>("FriendsTxt");
            // ShowScoreBar looks up this same id again under the friends panel when attaching the
            // get-more handler.
            _btn_getmore = _friendsBonus.FindById<Button>("btn_getmore");
            _dailyTxt = _dailyBonus.FindById<TextSceneObject>("DailyTxt");
            _houseBonusPercent = _houseBonusHint.FindById<TextSceneObject>("HouseBonusPercent");
            _houseBonusTxt = _houseBonusBtn.FindById<TextSceneObject>("HouseBonusTxt");
            _sectorDay5 = _dayPanel.FindById<SceneObject>("SectorDay5");
            _blinkingSector = _sectors.FindById<SceneObject>("BlinkingSector");
            _sector6 = _sectors.FindById<TextSceneObject>("sector6");
            _sector14 = _sectors.FindById<TextSceneObject>("sector14");
            _sector13 = _sectors.FindById<TextSceneObject>("sector13");
            _sector12 = _sectors.FindById<TextSceneObject>("sector12");
            _sector11 = _sectors.FindById<TextSceneObject>("sector11");
            _sector10 = _sectors.FindById<TextSceneObject>("sector10");
            _sector9 = _sectors.FindById<TextSceneObject>("sector9");
            _sector8 = _sectors.FindById<TextSceneObject>("sector8");
            _sector7 = _sectors.FindById<TextSceneObject>("sector7");
            _sector5 = _sectors.FindById<TextSceneObject>("sector5");
            _sector4 = _sectors.FindById<TextSceneObject>("sector4");
            _sector3 = _sectors.FindById<TextSceneObject>("sector3");
            _sector2 = _sectors.FindById<TextSceneObject>("sector2");
            _sector1 = _sectors.FindById<TextSceneObject>("sector1");
            _sector0 = _sectors.FindById<TextSceneObject>("sector0");
            _btnName = _btn_getmore.FindById<TextSceneObject>("BtnName");
            // The same id, MultiplierTxt, exists under both MultiplierBonus and SectorDay5.
            // Searching under SectorDay5 gives the day-five text that Show fills with the
            // multiplier.
            _sectorDay5MultiplierTxt = _sectorDay5.FindById<TextSceneObject>("MultiplierTxt");
            base.InitializeComponents();
        }
    }
}
