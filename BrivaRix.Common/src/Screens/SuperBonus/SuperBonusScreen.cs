/*
 * Runs a two-ring roulette bonus screen. InitializeComponents looks up the scene nodes by id, and
 * OnInitialized then caches the coin positions, wires the button handlers, pairs the big-circle
 * and little-circle sector texts into twelve ReelSector slots, posts the first-spin and intro
 * events, and starts a RouletteController. The owner then drives it from outside: SetupReelSectors
 * fills the ring labels, FinishWithSegment writes the win text and tells the controller where the
 * ball must stop, and the GoTo* and StopBall* methods step the scene's state machines through
 * their show and hide animations. Spin clicks launch the ball and raise the matching public event,
 * while Collect plays a coin animation and raises CollectClicked only when that animation state
 * exits. Update must be called every frame for the roulette to move, and it stops once Dispose
 * sets the cancel flag.
 */
using System;
using System.Collections.Generic;

using Evtero;
using Evtero.Content;
using Evtero.Events;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;
using Evtero.States;

using XLog;

using Slots.Common.Lobby.Model.Bonus;
using Slots.Common.Navigation;
using Slots.Common.Utils;

using BrivaRix.Common.Screens.Popups;
using BrivaRix.Common.Stages.Lobby.SuperBonus;
using BrivaRix.Common.Utils;

namespace BrivaRix.Common.Screens.SuperBonus
{
    /// <summary>
    /// Scene path matches the "GradualBonus" folder and "scene.object" file that the first
    /// constructor passes to its base.
    /// </summary>
    [SceneResource("GradualBonus/scene.object", ScreenConstructor.SharedCM)]
    public sealed class SuperBonusScreen : Screen, ISuperBonusScreen
    {
        /// <summary>
        /// Named after the class; the only call is the debug line in Dispose.
        /// </summary>
        private static readonly Logger LOG = LogManager.Default.GetLogger(typeof(SuperBonusScreen).Name);

        /// <summary>
        /// Stays null until OnInitialized creates it, so Update checks for null, but
        /// FinishWithSegment and GoToSBRPurchaseState assume it already exists.
        /// </summary>
        private RouletteController _rouletteController;
        /// <summary>
        /// Number of sectors on each ring. It sizes _reelSectors and bounds the loop in
        /// SetupReelSectors, which reads this many entries from both server arrays.
        /// </summary>
        private const int MAX_REEL_SECTORS = 12;

        /// <summary>
        /// Slot i pairs big-circle "Sector{i}" (the segment amount) with little-circle "Sector{i}"
        /// (the multiplier), so an index from the server addresses one column across both rings.
        /// </summary>
        private readonly ReelSector[] _reelSectors = new ReelSector[MAX_REEL_SECTORS];
        /// <summary>
        /// Set only in Dispose. After that, Update stops driving the roulette and
        /// OnCollectBtnClicked returns before it snapshots the checkbox or starts the coin
        /// animation.
        /// </summary>
        private bool _isCanceled;
        /// <summary>
        /// True from the moment a spin button is pressed until the coin animation ends, and during
        /// that time OnNavigateBack does not raise Canceled.
        /// </summary>
        private bool _ignoreBackButton;
        /// <summary>
        /// Set only by the first constructor. The second constructor leaves it false, so the share
        /// checkbox starts unchecked.
        /// </summary>
        private readonly bool _isSharingEnabled;
        /// <summary>
        /// Checkbox state captured when Collect is pressed and handed to CollectClicked only after
        /// the coin animation exits.
        /// </summary>
        private bool _shareFlag;
        /// <summary>
        /// Scene-layout position of the main result coin, read once in OnInitialized and passed to
        /// every later ChangeCoinPosition call for _resultText.
        /// </summary>
        private Vector2D _caesarCoinOriginalPoint;
        /// <summary>
        /// Same as the previous field, but for the win-up coin shown in the respin purchase state
        /// next to _winUpResultText.
        /// </summary>
        private Vector2D _winUpCaesarCoinOriginalPosition;

        /// <summary>
        /// Fields from here down are assigned in InitializeComponents by node id, so they are null
        /// until the base class calls it.
        /// </summary>
        protected SceneObject _root;
        protected SceneObject _biggerIsBetterIndicator;
        protected Button _againBtn;
        protected Button _spinNowBtn;
        protected Button _collectBtn;
        protected Button _closeBtn;
        protected Button _noThanksBtn;
        protected TextSceneObject _statusPointsTxt;
        protected TextSceneObject _formulaText;
        protected Button _playBtn;
        protected TextSceneObject _btnName;
        protected SceneObject _caesarCoin;
        protected SceneObject _caesarCoinWinUp;
        protected TextSceneObject _resultText;
        protected TextSceneObject _winUpResultText;
        protected CheckBox _shareCheckbox;
        protected SceneObject _lamps;
        protected SpriteSceneObject _centerWheel;
        protected SpriteSceneObject _centerWheelShadow;
        protected SceneObject _ballPosition;
        protected SceneObject _ballStopWinSounds;
        protected SpriteSceneObject _wheelShadow;
        protected ProgressBar _ball;
        protected SceneObject _littleCircle;
        protected SpriteSceneObject _shadow;
        protected SceneObject _bigCircle;
        /// <summary>
        /// Its scene text serves as the format template in GoToSBRPurchaseState, with the respin
        /// price filling {0}.
        /// </summary>
        protected TextSceneObject _spineAgainBtnTxt;
        /// <summary>
        /// FindAllById collections hold every matching node under the button, not only the first
        /// one.
        /// </summary>
        protected IReadOnlyCollection<TextSceneObject> _spinNowBtnBtnName;
        protected IReadOnlyCollection<TextSceneObject> _collectBtnBtnName;
        protected IReadOnlyCollection<TextSceneObject> _playBtnBtnName;
        protected IReadOnlyCollection<SceneObject> _collectBtncoin1;
        /// <summary>
        /// Big-circle sector texts receive segment amounts and little-circle sector texts receive
        /// multipliers, through the ReelSector pairs built in OnInitialized.
        /// </summary>
        protected TextSceneObject _littleCircleSector10;
        protected TextSceneObject _bigCircleSector10;
        protected TextSceneObject _littleCircleSector9;
        protected TextSceneObject _bigCircleSector9;
        protected TextSceneObject _littleCircleSector8;
        protected TextSceneObject _bigCircleSector8;
        protected TextSceneObject _littleCircleSector7;
        protected TextSceneObject _bigCircleSector7;
        protected TextSceneObject _littleCircleSector6;
        protected TextSceneObject _bigCircleSector6;
        protected TextSceneObject _littleCircleSector5;
        protected TextSceneObject _bigCircleSector5;
        protected TextSceneObject _littleCircleSector4;
        protected TextSceneObject _bigCircleSector4;
        protected TextSceneObject _littleCircleSector3;
        protected TextSceneObject _bigCircleSector3;
        protected TextSceneObject _littleCircleSector2;
        protected TextSceneObject _bigCircleSector2;
        protected TextSceneObject _littleCircleSector1;
        protected TextSceneObject _bigCircleSector1;
        protected TextSceneObject _littleCircleSector0;
        protected TextSceneObject _bigCircleSector0;
        protected TextSceneObject _littleCircleSector11;
        protected TextSceneObject _bigCircleSector11;

        /// <summary>
        /// Canceled and CollectClicked start with empty handlers so they can be invoked without a
        /// null check, while the other events are null-checked before they are raised.
        /// </summary>
        public event Action Canceled = () => {};
        public event Action<bool> CollectClicked = _ => {};
        public event Action PlayClicked;
        public event Action NoThanksClicked;
        public event Action SpinAgainClicked;
        public event Action SpinNowClicked;
        public event Action CloseClicked;
        /// <summary>
        /// Relayed from RouletteController.BallStopped by OnBallStopped.
        /// </summary>
        public event Action BallStopped;

        /// <summary>
        /// Event ids posted to the state machines of the scene nodes. A string has effect only if
        /// the scene defines a matching event.
        /// </summary>
        private static class States
        {
            /// <summary>
            /// Besides being posted, this id locates the collect button's state whose Exited event
            /// triggers CoinsAnimationDone.
            /// </summary>
            public static readonly FastString COINS_ANIMATION = FastString.Make("collect_anim");
            public static readonly FastString FIRST_SUPER_BONUS = FastString.Make("spin_1");
            public static readonly FastString RESPIN_SUPER_BONUS = FastString.Make("spin_2");
            public static readonly FastString RECOVERY_RESPIN_SUPER_BONUS = FastString.Make("recover");

            public static readonly FastString PLAY_HIDE = FastString.Make("play_disappear");

            public static readonly FastString SPIN_AGAIN_SHOW = FastString.Make("spin_again_appear");
            public static readonly FastString SPIN_AGAIN_HIDE = FastString.Make("spin_again_disappear");

            public static readonly FastString ALMOST_THERE_SHOW = FastString.Make("almost_appear");
            public static readonly FastString ALMOST_THERE_HIDE = FastString.Make("almost_disappear");

            public static readonly FastString SPIN_NOW_SHOW = FastString.Make("spin_now_appear");
            public static readonly FastString SPIN_NOW_HIDE = FastString.Make("spin_now_disappear");
            public static readonly FastString SPIN_NOW_RECOVERY_SHOW = FastString.Make("spin_now_recovery_appear");

            public static readonly FastString COLLECT_NORMAL_SHOW = FastString.Make("collect_appear_normal");
            public static readonly FastString COLLECT_NORMAL_HIDE = FastString.Make("collect_disappear_normal");
            public static readonly FastString COLLECT_RESPIN_SHOW = FastString.Make("collect_appear_respin");

            /// <summary>
            /// Posted to a single button: "dis" disables the button that started a spin, and "init"
            /// resets the collect button for the next collect.
            /// </summary>
            public static readonly FastString DISABLE_SCENE_OBJECT = FastString.Make("dis");
            public static readonly FastString INIT_SCENE_OBJECT = FastString.Make("init");

            /// <summary>
            /// Lamp modes in use: 4 when a ball is launched, 3 when a respin ball stops, and 2 in
            /// recovery and in the respin purchase state.
            /// </summary>
            public static readonly FastString LAMPS_MODE_2 = FastString.Make("Mode2");
            public static readonly FastString LAMPS_MODE_3 = FastString.Make("Mode3");
            public static readonly FastString LAMPS_MODE_4 = FastString.Make("Mode4");

            public static readonly FastString BALL_STOP = FastString.Make("ball_stop");
            public static readonly FastString BALL_HIDE = FastString.Make("ball_hide");
            public static readonly FastString SECTOR_GLOW_HIDE = FastString.Make("sector_glow_hide");

            /// <summary>
            /// Background-music and win-sound events. The two win sounds go to _ballStopWinSounds
            /// rather than to the scene root.
            /// </summary>
            public static readonly FastString START_SUPER_BONUS_MUSIC = FastString.Make("PlayBgMusic");
            public static readonly FastString STOP_SUPER_BONUS_MUSIC = FastString.Make("StopBgMusic");
            public static readonly FastString START_RESPIN_SUPER_BONUS_MUSIC = FastString.Make("PlaySbrMusic");
            public static readonly FastString WIN_SOUND_NORMAL = FastString.Make("ball_stop_win1");
            public static readonly FastString WIN_SOUND_RESPIN = FastString.Make("ball_stop_win2");

            public static readonly FastString INTRO_SOUND = FastString.Make("intro_sound");
        }

        /// <summary>
        /// Loads GradualBonus/scene.object through the shared hierarchic content manager and
        /// records whether sharing starts checked.
        /// </summary>
        public SuperBonusScreen(IHierarchicContentManager commonContentManager, bool isSharingEnabled)
            : base("GradualBonus", "scene.object", commonContentManager)
        {
            _isSharingEnabled = isSharingEnabled;
        }

        /// <summary>
        /// Loads scene.object from the given content manager, with sharing off.
        /// </summary>
        public SuperBonusScreen(IContentManager contentManager)
            : base(contentManager, "scene.object")
        {
        }

        /// <summary>
        /// Reads and writes the indicator node's visibility directly, so it is usable only after
        /// InitializeComponents has run.
        /// </summary>
        public bool BibIndicatorVisible
        {
            get { return _biggerIsBetterIndicator.Visible; }
            set { _biggerIsBetterIndicator.Visible = value; }
        }

        protected override bool PreserveAspectRation { get { return true; } }

        protected override void OnInitialized()
        {
            // The base call comes first because the node fields it populates are used by every
            // line below.
            base.OnInitialized();
            // Positions are captured before any ChangeCoinPosition call can move the coins, so
            // they hold the layout values.
            _caesarCoinOriginalPoint = _caesarCoin.Model.Position;
            _winUpCaesarCoinOriginalPosition = _caesarCoinWinUp.Model.Position;
            _playBtn.Clicked += OnPlayBtnClicked;
            _spinNowBtn.Clicked += OnSpinNowButtonClicked;
            _againBtn.Clicked += OnSpinAgainButtonClicked;
            _noThanksBtn.Clicked += OnNoThanksButtonClicked;
            _closeBtn.Clicked += OnCloseButtonClicked;
            _collectBtn.Clicked += OnCollectBtnClicked;
            // CollectClicked is tied to the end of the coin animation rather than to the click.
            // Leaving the "collect_anim" state is what finishes a collect.
            _collectBtn.StateMachine.FindStateById(States.COINS_ANIMATION).Exited += CoinsAnimationDone;
            _shareCheckbox.Down = _isSharingEnabled;

            // Hard-wired pairing of matching sector numbers on the two rings. Slot order has to
            // match the index order of the server's segments and multipliers arrays.
            _reelSectors[0] = new ReelSector(_bigCircleSector0, _littleCircleSector0);
            _reelSectors[1] = new ReelSector(_bigCircleSector1, _littleCircleSector1);
            _reelSectors[2] = new ReelSector(_bigCircleSector2, _littleCircleSector2);
            _reelSectors[3] = new ReelSector(_bigCircleSector3, _littleCircleSector3);
            _reelSectors[4] = new ReelSector(_bigCircleSector4, _littleCircleSector4);
            _reelSectors[5] = new ReelSector(_bigCircleSector5, _littleCircleSector5);
            _reelSectors[6] = new ReelSector(_bigCircleSector6, _littleCircleSector6);
            _reelSectors[7] = new ReelSector(_bigCircleSector7, _littleCircleSector7);
            _reelSectors[8] = new ReelSector(_bigCircleSector8, _littleCircleSector8);
            _reelSectors[9] = new ReelSector(_bigCircleSector9, _littleCircleSector9);
            _reelSectors[10] = new ReelSector(_bigCircleSector10, _littleCircleSector10);
            _reelSectors[11] = new ReelSector(_bigCircleSector11, _littleCircleSector11);

            // The first-spin layout and the intro sound are posted without waiting, before the
            // roulette starts.
            _sceneObject.PostStateMachineEvent(States.FIRST_SUPER_BONUS);
            _sceneObject.PostStateMachineEvent(States.INTRO_SOUND);

            // The controller receives the ring, shadow, wheel and ball models plus the ball's
            // start position, and it animates them on its own.
            _rouletteController = new RouletteController(_sceneObject, _bigCircle.Model, _littleCircle.Model, _shadow.Model, _centerWheelShadow.Model, _centerWheel.Model, _ball.Model, _ball, _ball.Numeric, _ballPosition.Model.Position);
            // Subscribed before Run so that no stop notification is missed.
            _rouletteController.BallStopped += OnBallStopped;
            _rouletteController.Run();
            // Device-specific override that forces the root scale to 1:1 on that device.
            if (Static.DeviceScreen.IsNexus9) _sceneObject.Model.Scale = new Vector2D(1f, 1f);
        }

        /// <summary>
        /// Forwards the controller's stop notification to the screen's own null-checked event.
        /// </summary>
        private void OnBallStopped()
        {
            if (BallStopped != null) BallStopped();
        }

        /// <summary>
        /// The flag is set before base disposal, so a late Update or Collect tap does nothing
        /// further.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _isCanceled = true;
            LOG.Debug("Disposed");
            base.Dispose(disposing);
        }

        /// <summary>
        /// Always returns true, so the back press counts as handled even while a spin is in
        /// progress and Canceled is suppressed.
        /// </summary>
        public override bool OnNavigateBack()
        {
            if (!_ignoreBackButton) Canceled();
            return true;
        }

        /// <summary>
        /// Caller-driven frame tick. It does nothing before OnInitialized has created the
        /// controller or after Dispose.
        /// </summary>
        public void Update(GameTime time)
        {
            if (!_isCanceled && _rouletteController != null)
                _rouletteController.Update(time);
        }

        /// <summary>
        /// async void, so callers cannot await it. The spin-again panel finishes hiding before the
        /// almost-there panel starts showing.
        /// </summary>
        public async void GoToOneMinuteDelayState()
        {
            await _sceneObject.PostStateMachineEventAsync(States.SPIN_AGAIN_HIDE);
            await _sceneObject.PostStateMachineEventAsync(States.ALMOST_THERE_SHOW);
        }

        /// <summary>
        /// Reverse of GoToOneMinuteDelayState: the almost-there panel hides first, then the
        /// spin-again panel shows.
        /// </summary>
        public async void GoToSpinAgainShowState()
        {
            await _sceneObject.PostStateMachineEventAsync(States.ALMOST_THERE_HIDE);
            await _sceneObject.PostStateMachineEventAsync(States.SPIN_AGAIN_SHOW);
        }

        /// <summary>
        /// Restores the respin layout after recovery. All four events are posted without waiting,
        /// so their animations can overlap.
        /// </summary>
        public void GoToSBRecoveryState()
        {
            _sceneObject.PostStateMachineEvent(States.RECOVERY_RESPIN_SUPER_BONUS);
            _sceneObject.PostStateMachineEvent(States.START_RESPIN_SUPER_BONUS_MUSIC);
            _sceneObject.PostStateMachineEvent(States.SPIN_NOW_RECOVERY_SHOW);
            _lamps.PostStateMachineEvent(States.LAMPS_MODE_2);
        }

        /// <summary>
        /// The close button's visibility picks which panel is currently up. If it is visible the
        /// almost-there panel is hidden, otherwise the spin-again panel is, and only after that
        /// does Spin Now appear.
        /// </summary>
        public async void GoToSuperBonusSpinNowState()
        {
            if (_closeBtn.Visible)
            {
                await _sceneObject.PostStateMachineEventAsync(States.ALMOST_THERE_HIDE);
            }
            else
            {
                await _sceneObject.PostStateMachineEventAsync(States.SPIN_AGAIN_HIDE);
            }
            await _sceneObject.PostStateMachineEventAsync(States.SPIN_NOW_SHOW);
        }

        /// <summary>
        /// ball_stop is posted without waiting. The win sound, hiding Play and showing Collect then
        /// run one after another, and the bonus music restarts last.
        /// </summary>
        public async void StopBallNormal()
        {
			_sceneObject.PostStateMachineEvent(States.BALL_STOP);
			await _ballStopWinSounds.PostStateMachineEventAsync(States.WIN_SOUND_NORMAL);
            await _sceneObject.PostStateMachineEventAsync(States.PLAY_HIDE);
            await _sceneObject.PostStateMachineEventAsync(States.COLLECT_NORMAL_SHOW);
			_sceneObject.PostStateMachineEvent(States.START_SUPER_BONUS_MUSIC);
        }

        /// <summary>
        /// Respin version of the stop sequence: lamps switch to mode 3 and the second win sound
        /// plays, then Spin Now hides before the respin Collect panel shows.
        /// </summary>
        public async void StopBallRespin()
        {
			_sceneObject.PostStateMachineEvent(States.BALL_STOP);
            _lamps.PostStateMachineEvent(States.LAMPS_MODE_3);
            await _ballStopWinSounds.PostStateMachineEventAsync(States.WIN_SOUND_RESPIN);
            await _sceneObject.PostStateMachineEventAsync(States.SPIN_NOW_HIDE);
            await _sceneObject.PostStateMachineEventAsync(States.COLLECT_RESPIN_SHOW);
        }

        /// <summary>
        /// A null response or a null megaBonus leaves the labels unchanged. Otherwise both segments
        /// and multipliers must hold at least MAX_REEL_SECTORS entries, and entry i is written into
        /// slot i.
        /// </summary>
        public void SetupReelSectors(SuperBonusInfoResponse superBonusInfoResponse)
        {
            if (superBonusInfoResponse == null || superBonusInfoResponse.megaBonus == null)
                return;

            var megaBonus = superBonusInfoResponse.megaBonus;
            for (var i = 0; i < MAX_REEL_SECTORS; i++)
            {
                _reelSectors[i].SetSegmentValue(megaBonus.segments[i]);
                _reelSectors[i].SetMultiplierValue(megaBonus.multipliers[i]);
            }
        }

        public void FinishWithSegment(SuperBonusWinInfo winInfo)
        {
            // For Amount 200, Multiplier 2 and TotalWinAmount 400, the formula reads "200 X 2 =
            // 400" and the result text reads "  400". Multiplier uses its default ToString.
            var formatedWin = winInfo.TotalWinAmount.ToCommaSeparatedString();
            var winText = string.Format("{0} X {1} = {2}", winInfo.Amount.ToCommaSeparatedString(), winInfo.Multiplier, formatedWin);
            _formulaText.Text = winText;
            _resultText.Text = "  " + formatedWin;
            // Text and coin placement are written before the controller is told which amount
            // segment and multiplier segment to stop on.
            ChangeCoinPosition(_caesarCoin, _caesarCoinOriginalPoint, _resultText);
            _rouletteController.Stop(winInfo.AmountSegmentId, winInfo.MultiplierSegmentId);
        }

        private void OnPlayBtnClicked()
        {
            StartSpinButtonClicked(_playBtn, PlayClicked);
        }

        private void OnSpinNowButtonClicked()
        {
            StartSpinButtonClicked(_spinNowBtn, SpinNowClicked);
        }

        /// <summary>
        /// Shared start-spin path. It blocks back navigation until the coin animation ends,
        /// disables the pressed button, arms Collect and the share checkbox, launches the ball, and
        /// only then raises the screen event.
        /// </summary>
        private void StartSpinButtonClicked(Button button, Action screenAction)
        {
            _ignoreBackButton = true;
            button.IsTouchable = false;
            button.PostStateMachineEvent(States.DISABLE_SCENE_OBJECT);
            _collectBtn.IsTouchable = true;
            _collectBtn.PostStateMachineEvent(States.INIT_SCENE_OBJECT);
            _shareCheckbox.IsTouchable = true;
            _lamps.PostStateMachineEvent(States.LAMPS_MODE_4);
            _rouletteController.LaunchBall();
            if (screenAction != null) screenAction();
        }

        private void OnCollectBtnClicked()
        {
            // Collect and the checkbox are disabled before the cancel check, so even on a disposed
            // screen a second tap cannot start another collect.
            _collectBtn.IsTouchable = false;
            _shareCheckbox.IsTouchable = false;
            if (_isCanceled) return;
            // The share choice is frozen here, because the checkbox is no longer touchable and
            // CollectClicked fires later.
            _shareFlag = _shareCheckbox.Down;
            _collectBtn.PostStateMachineEvent(States.COINS_ANIMATION);
        }

        private void OnSpinAgainButtonClicked()
        {
            if (SpinAgainClicked != null) SpinAgainClicked();
        }

        private void OnNoThanksButtonClicked()
        {
            if (NoThanksClicked != null) NoThanksClicked();
        }

        /// <summary>
        /// Runs when the collect animation state exits. It raises CollectClicked with the frozen
        /// share choice and re-enables back navigation.
        /// </summary>
        private void CoinsAnimationDone()
        {
            CollectClicked(_shareFlag);
            _ignoreBackButton = false;
        }

        private void OnCloseButtonClicked()
        {
            if (CloseClicked != null) CloseClicked();
        }

        /// <summary>
        /// The price and status-point labels use their current scene text as the format template.
        /// The roulette is reset and restarted at once, and the state changes are awaited in order:
        /// Collect hides, the music and layout switch to respin, and lamps mode 2 completes before
        /// the status-points visibility is applied.
        /// </summary>
        public async void GoToSBRPurchaseState(double maxWin, double sbrPrice, bool statusPointsVisible, int statusPoints)
        {
            _winUpResultText.Text = "  " + maxWin.ToCommaSeparatedString();
            _spineAgainBtnTxt.Text = String.Format(_spineAgainBtnTxt.Text, sbrPrice);
            if (statusPointsVisible)
            {
                _statusPointsTxt.Text = String.Format(_statusPointsTxt.Text, statusPoints);
            }
            else
            {
                // Cleared when hidden. Visibility itself is set only at the end, after the lamp
                // animation.
                _statusPointsTxt.Text = string.Empty;
            }
            ChangeCoinPosition(_caesarCoinWinUp, _winUpCaesarCoinOriginalPosition, _winUpResultText);
            _sceneObject.PostStateMachineEvent(States.BALL_HIDE);
            _sceneObject.PostStateMachineEvent(States.SECTOR_GLOW_HIDE);
            // Reinit followed by Run prepares the wheel for the next ball while the hide and show
            // animations play.
            _rouletteController.Reinit();
            _rouletteController.Run();

            await _sceneObject.PostStateMachineEventAsync(States.COLLECT_NORMAL_HIDE);
            _sceneObject.PostStateMachineEvent(States.STOP_SUPER_BONUS_MUSIC);
            _sceneObject.PostStateMachineEvent(States.RESPIN_SUPER_BONUS);
            _sceneObject.PostStateMachineEvent(States.START_RESPIN_SUPER_BONUS_MUSIC);
            _sceneObject.PostStateMachineEvent(States.SPIN_AGAIN_SHOW);
            await _lamps.PostStateMachineEventAsync(States.LAMPS_MODE_2);
            _statusPointsTxt.Visible = statusPointsVisible;
        }

        /// <summary>
        /// Wraps a raw string id in a FastString parameter event and posts it straight to the
        /// node's state machine. Every helper method below goes through it.
        /// </summary>
        private static void PostEvent(SceneObject target, string eventId)
        {
            target.StateMachine.PostEvent(new ParamEvent<FastString>((FastString)eventId));
        }

        /// <summary>
        /// Root helpers post raw ids to the root node. Several of the same ids exist in States but
        /// are posted to _sceneObject elsewhere in this class.
        /// </summary>
        public void Root_Anim() { PostEvent(_root, "anim"); }
        public void Root_BallStop() { PostEvent(_root, "ball_stop"); }
        public void Root_SectorGlowHide() { PostEvent(_root, "sector_glow_hide"); }
        public void Root_Spin2() { PostEvent(_root, "spin_2"); }
        public void Root_Spin1() { PostEvent(_root, "spin_1"); }
        public void Root_Recover() { PostEvent(_root, "recover"); }
        public void Root_SpinAgainDisappear() { PostEvent(_root, "spin_again_disappear"); }
        public void Root_SpinNowAppear() { PostEvent(_root, "spin_now_appear"); }
        public void Root_PlayAppear() { PostEvent(_root, "play_appear"); }
        public void Root_CollectDisappearNormal() { PostEvent(_root, "collect_disappear_normal"); }
        public void Root_CollectAppearRespin() { PostEvent(_root, "collect_appear_respin"); }
        public void Root_CollectDisappearRespin() { PostEvent(_root, "collect_disappear_respin"); }
        public void Root_SpinNowRecoveryAppear() { PostEvent(_root, "spin_now_recovery_appear"); }
        public void Root_SpinNowRecoveryDisappear() { PostEvent(_root, "spin_now_recovery_disappear"); }
        public void Root_SpinNowDisappear() { PostEvent(_root, "spin_now_disappear"); }
        public void Root_PlayDisappear() { PostEvent(_root, "play_disappear"); }
        public void Root_SpinAgainAppear() { PostEvent(_root, "spin_again_appear"); }
        public void Root_AlmostDisappear() { PostEvent(_root, "almost_disappear"); }
        public void Root_AlmostAppear() { PostEvent(_root, "almost_appear"); }
        public void Root_CollectAppearNormal() { PostEvent(_root, "collect_appear_normal"); }
        public void Root_BallHide() { PostEvent(_root, "ball_hide"); }
        public void Root_BallSoundOff() { PostEvent(_root, "ball_SoundOff"); }
        public void Root_BallRotation() { PostEvent(_root, "ball_rotation"); }
        public void Root_BallGo() { PostEvent(_root, "ball_go"); }
        public void Root_BallStoppingSoundCycle() { PostEvent(_root, "ball_stoppingSoundCycle"); }
        public void Root_BallStopping() { PostEvent(_root, "ball_stopping"); }
        public void Root_StopBgMusic() { PostEvent(_root, "StopBgMusic"); }
        public void Root_PlayBgMusic() { PostEvent(_root, "PlayBgMusic"); }
        public void Root_PlaySbrMusic() { PostEvent(_root, "PlaySbrMusic"); }
        public void Root_IntroSound() { PostEvent(_root, "intro_sound"); }
        public void Root_StartWoodLight() { PostEvent(_root, "start_wood_light"); }
        public void Root_HideWoodLight() { PostEvent(_root, "hide_wood_light"); }

        /// <summary>
        /// Button helpers post "init", "up" and "dis" to the named button's own state machine.
        /// </summary>
        public void AgainBtn_Init() { PostEvent(_againBtn, "init"); }
        public void AgainBtn_Up() { PostEvent(_againBtn, "up"); }
        public void AgainBtn_Dis() { PostEvent(_againBtn, "dis"); }

        public void SpinNowBtn_Init() { PostEvent(_spinNowBtn, "init"); }
        public void SpinNowBtn_Up() { PostEvent(_spinNowBtn, "up"); }
        public void SpinNowBtn_Dis() { PostEvent(_spinNowBtn, "dis"); }

        /// <summary>
        /// Besides "up", "init" and "dis", the collect button accepts "collect_anim", whose exit
        /// ends a collect, and "collect_btn_end".
        /// </summary>
        public void CollectBtn_Up() { PostEvent(_collectBtn, "up"); }
        public void CollectBtn_Init() { PostEvent(_collectBtn, "init"); }
        public void CollectBtn_CollectAnim() { PostEvent(_collectBtn, "collect_anim"); }
        public void CollectBtn_CollectBtnEnd() { PostEvent(_collectBtn, "collect_btn_end"); }
        public void CollectBtn_Dis() { PostEvent(_collectBtn, "dis"); }

        public void PlayBtn_Init() { PostEvent(_playBtn, "init"); }
        public void PlayBtn_Up() { PostEvent(_playBtn, "up"); }
        public void PlayBtn_Dis() { PostEvent(_playBtn, "dis"); }

        /// <summary>
        /// Lamp helpers cover modes 1 to 5, while the screen's own flow posts only modes 2, 3 and
        /// 4.
        /// </summary>
        public void Lamps_Mode4() { PostEvent(_lamps, "Mode4"); }
        public void Lamps_Mode5() { PostEvent(_lamps, "Mode5"); }
        public void Lamps_Mode2() { PostEvent(_lamps, "Mode2"); }
        public void Lamps_Mode3() { PostEvent(_lamps, "Mode3"); }
        public void Lamps_Mode1() { PostEvent(_lamps, "Mode1"); }

        /// <summary>
        /// Posts the reset or either win sound to the win-sound node.
        /// </summary>
        public void BallStopWinSounds_Init() { PostEvent(_ballStopWinSounds, "init"); }
        public void BallStopWinSounds_BallStopWin1() { PostEvent(_ballStopWinSounds, "ball_stop_win1"); }
        public void BallStopWinSounds_BallStopWin2() { PostEvent(_ballStopWinSounds, "ball_stop_win2"); }

        protected override void InitializeComponents()
        {
            // Every later lookup is scoped under "root". The base call is kept last so its own
            // initialization runs after these fields are set.
            _root = _sceneObject.FindById<SceneObject>((FastString)"root");
            _biggerIsBetterIndicator = _root.FindById<SceneObject>((FastString)"BiggerIsBetterIndicator");
            _againBtn = _root.FindById<Button>((FastString)"AgainBtn");
            _spinNowBtn = _root.FindById<Button>((FastString)"SpinNowBtn");
            _collectBtn = _root.FindById<Button>((FastString)"CollectBtn");
            _closeBtn = _root.FindById<Button>((FastString)"CloseBtn");
            _noThanksBtn = _root.FindById<Button>((FastString)"NoThanksBtn");
            _statusPointsTxt = _root.FindById<TextSceneObject>((FastString)"StatusPointsTxt");
            _formulaText = _root.FindById<TextSceneObject>((FastString)"FormulaText");
            _playBtn = _root.FindById<Button>((FastString)"PlayBtn");
            _btnName = _root.FindById<TextSceneObject>((FastString)"BtnName");
            _caesarCoin = _root.FindById<SceneObject>((FastString)"caesarCoin");
            _caesarCoinWinUp = _root.FindById<SceneObject>((FastString)"caesarCoinWinUp");
            _resultText = _root.FindById<TextSceneObject>((FastString)"ResultText");
            _winUpResultText = _root.FindById<TextSceneObject>((FastString)"WinUpResultText");
            _shareCheckbox = _root.FindById<CheckBox>((FastString)"ShareCheckbox");
            _lamps = _root.FindById<SceneObject>((FastString)"lamps");
            _centerWheel = _root.FindById<SpriteSceneObject>((FastString)"CenterWheel");
            _centerWheelShadow = _root.FindById<SpriteSceneObject>((FastString)"CenterWheelShadow");
            _ballPosition = _root.FindById<SceneObject>((FastString)"BallPosition");
            _ballStopWinSounds = _root.FindById<SceneObject>((FastString)"BallStopWinSounds");
            _wheelShadow = _root.FindById<SpriteSceneObject>((FastString)"WheelShadow");
            _ball = _root.FindById<ProgressBar>((FastString)"Ball");
            _littleCircle = _root.FindById<SceneObject>((FastString)"LittleCircle");
            _shadow = _root.FindById<SpriteSceneObject>((FastString)"Shadow");
            _bigCircle = _root.FindById<SceneObject>((FastString)"BigCircle");
            // The again-button label is looked up inside that button, so a same-named node
            // elsewhere cannot be picked up.
            _spineAgainBtnTxt = _againBtn.FindById<TextSceneObject>((FastString)"SpineAgainBtnTxt");
            _spinNowBtnBtnName = _spinNowBtn.FindAllById<TextSceneObject>((FastString)"BtnName");
            _collectBtnBtnName = _collectBtn.FindAllById<TextSceneObject>((FastString)"BtnName");
            _playBtnBtnName = _playBtn.FindAllById<TextSceneObject>((FastString)"BtnName");
            _collectBtncoin1 = _collectBtn.FindAllById<SceneObject>((FastString)"coin1");
            // Both rings use the same "SectorN" ids, so each lookup is scoped to its circle to
            // tell big from little.
            _littleCircleSector10 = _littleCircle.FindById<TextSceneObject>((FastString)"Sector10");
            _bigCircleSector10 = _bigCircle.FindById<TextSceneObject>((FastString)"Sector10");
            _littleCircleSector9 = _littleCircle.FindById<TextSceneObject>((FastString)"Sector9");
            _bigCircleSector9 = _bigCircle.FindById<TextSceneObject>((FastString)"Sector9");
            _littleCircleSector8 = _littleCircle.FindById<TextSceneObject>((FastString)"Sector8");
            _bigCircleSector8 = _bigCircle.FindById<TextSceneObject>((FastString)"Sector8");
            _littleCircleSector7 = _littleCircle.FindById<TextSceneObject>((FastString)"Sector7");
            _bigCircleSector7 = _bigCircle.FindById<TextSceneObject>((FastString)"Sector7");
            _littleCircleSector6 = _littleCircle.FindById<TextSceneObject>((FastString)"Sector6");
            _bigCircleSector6 = _bigCircle.FindById<TextSceneObject>((FastString)"Sector6");
            _littleCircleSector5 = _littleCircle.FindById<TextSceneObject>((FastString)"Sector5");
            _bigCircleSector5 = _bigCircle.FindById<TextSceneObject>((FastString)"Sector5");
            _littleCircleSector4 = _littleCircle.FindById<TextSceneObject>((FastString)"Sector4");
            _bigCircleSector4 = _bigCircle.FindById<TextSceneObject>((FastString)"Sector4");
            _littleCircleSector3 = _littleCircle.FindById<TextSceneObject>((FastString)"Sector3");
            _bigCircleSector3 = _bigCircle.FindById<TextSceneObject>((FastString)"Sector3");
            _littleCircleSector2 = _littleCircle.FindById<TextSceneObject>((FastString)"Sector2");
            _bigCircleSector2 = _bigCircle.FindById<TextSceneObject>((FastString)"Sector2");
            _littleCircleSector1 = _littleCircle.FindById<TextSceneObject>((FastString)"Sector1");
            _bigCircleSector1 = _bigCircle.FindById<TextSceneObject>((FastString)"Sector1");
            _littleCircleSector0 = _littleCircle.FindById<TextSceneObject>((FastString)"Sector0");
            _bigCircleSector0 = _bigCircle.FindById<TextSceneObject>((FastString)"Sector0");
            _littleCircleSector11 = _littleCircle.FindById<TextSceneObject>((FastString)"Sector11");
            _bigCircleSector11 = _bigCircle.FindById<TextSceneObject>((FastString)"Sector11");
            base.InitializeComponents();
        }

        /// <summary>
        /// Binds one column of the wheel: the segment amount text on the big circle and the
        /// multiplier text on the little circle.
        /// </summary>
        private class ReelSector
        {
            private readonly TextSceneObject _segmentTextObject;
            private readonly TextSceneObject _multiplierTextObject;

            public ReelSector(TextSceneObject segmentTextObject, TextSceneObject multiplierTextObject)
            {
                _segmentTextObject = segmentTextObject;
                _multiplierTextObject = multiplierTextObject;
            }

            public void SetSegmentValue(int value)
            {
                // Formats the amount with the shortened-number helper, using arguments 3 and 1 and
                // the pattern "#,0.#".
                _segmentTextObject.Text = value.ToShortenedString(3, 1, "#,0.#");
            }

            public void SetMultiplierValue(double value)
            {
                // "F0" rounds to a whole number with no decimals, so 3 shows as "X3" and 1.6 as
                // "X2".
                _multiplierTextObject.Text = "X" + value.ToString("F0");
            }
        }
    }
}
