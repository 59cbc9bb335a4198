/*
 * Drives a lobby bottom panel: an hourly bonus countdown with a progress bar and collect button, a
 * right button that switches between friends and social connect, a gifts counter, and promotion
 * indicators. SetBonus turns a server response into a BonusDescription plus a step counter, and
 * UpdateBonusState then picks a waiting or ready state. Update, called once per frame, counts the
 * timer down and switches to ready when the end time passes. Clicking collect raises
 * CollectBonusClick or PlaySuperBonusClick; StartBonusCollecting plays the coin animation and then
 * re-applies the bonus state, and while it runs _isCollecting holds back any new SetBonus.
 * Initialize must run before StartBonusCollecting or Deinitialize, because it creates the
 * cancellation token source both of them read.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BrivaRix.Common;
using BrivaRix.Common.Screens.Panels;
using BrivaRix.Common.Screens.Popups;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Content;
using Evtero.Events;
using Evtero.Scene;
using Evtero.SceneV2;
using Evtero.SceneV2.Resource;
using Evtero.SceneV2.Widgets;
using Slots.Common;
using Slots.Common.Lobby.Model.Bonus;
using Slots.Common.Lobby.Model.Bonus.Info;
using Slots.Common.Navigation;
using Slots.Common.Utils;
using Type = System.Type;

namespace BrivaRix.Common.Screens
{
    /// <summary>
    /// Bonus, button and indicator visuals are driven only by posting named events to scene element
    /// state machines; the element references are resolved in InitializeComponents.
    /// </summary>
    [SceneResource("Panels/Bottom_new/scene@.object", ScreenConstructor.SharedCM)]
    public class BottomPanelV2 : Screen, IBottomPanel
    {
        /// <summary>
        /// Snapshot of the bonus being tracked; TimeInterval is in seconds (the server interval
        /// times 60), and BonusValue is both the coin amount shown in the waiting message and the
        /// default amount for StartBonusCollecting.
        /// </summary>
        private class BonusDescription
        {
            public int BonusId { get; set; }
            public string BonusType { get; set; }
            public BonusInfo BonusInfo { get; set; }
            public long BonusValue { get; set; }
            public long TimeInterval { get; set; }
        }

        /// <summary>
        /// Returns the panel itself, so callers holding only IBottomPanel can reach the underlying
        /// screen.
        /// </summary>
        public IScreen Screen {
            get { return this; }
        }

        public bool BibIndicatorVisible
        {
            get { return _biggerIsBetterIndicator.Visible; }
            set { _biggerIsBetterIndicator.Visible = value; }
        }

        /// <summary>
        /// Converts between the indicator container's state name and the enum through
        /// PROMOTION_INDICATORS_RELATION, scanning it linearly in both directions.
        /// </summary>
        public PromotionIndicatorsGroup VisibleIndicators
        {
            get {
                foreach (var t in PROMOTION_INDICATORS_RELATION)
                {
                    // The setter only stores names taken from the table, and the initial value
                    // NoIndicators is in it, so a match is found unless the field was changed some
                    // other way.
                    if (t.Item1 == _currentPromotionIndicatorsContainerState)
                    {
                        return t.Item2;
                    }
                }
                
                throw new InvalidOperationException();
            }
            set
            {
                // An enum value with no row in the table leaves groupState null and throws below.
                FastString groupState = null;
                foreach (var t in PROMOTION_INDICATORS_RELATION)
                {
                    if (t.Item2 == value)
                    {
                        groupState = t.Item1;
                        break;
                    }
                }
                
                if (groupState == null)
                    throw new InvalidOperationException();

                // Re-selecting the current group posts nothing, so the container's state machine
                // is not re-entered.
                if (groupState == _currentPromotionIndicatorsContainerState)
                    return;

                _promotionIndicatorsContainer.PostStateMachineEvent(groupState);
                _currentPromotionIndicatorsContainerState = groupState;
            }
        }

        /// <summary>
        /// Two bars share the panel and only one is visible; the state is read purely from which
        /// bar _currnetProgress references.
        /// </summary>
        public ProgressBarState ProgressBarState
        {
            get
            {
                if (!ReferenceEquals(_currnetProgress, _progress))
                    return ProgressBarState.HyperPower;

                return ProgressBarState.Default;
            }
            set
            {
                // Any value other than Default selects the orange bar.
                var newCurrentProgress = value == ProgressBarState.Default ? _progress : _progressOrange;
                
                if(ReferenceEquals(_currnetProgress, newCurrentProgress))
                    return;
                
                // Copies the fill before swapping, so switching bars keeps the progress the player
                // sees; the new bar is shown before the old one is hidden.
                newCurrentProgress.Numeric.Value = _currnetProgress.Numeric.Value;
                newCurrentProgress.Visible = true;
                _currnetProgress.Visible = false;
                _currnetProgress = newCurrentProgress;       
            }
        }

        /// <summary>
        /// Always reports the hourly bonus, whatever has been set.
        /// </summary>
        public BonusType BonusType
        {
            get { return BonusType.HourlyBonus; }
        }

        private bool IsBonusSet
        {
            get { return _bonusDescription != null; }
        }

        /// <summary>
        /// Preloaded in OnInitialized and played when a collection starts.
        /// </summary>
        private const string BONUS_SOUND_NAME = "Bonus.ogg";
        private readonly CoinsAnimator _coinsAnimator;
        /// <summary>
        /// Starts as "none", which is the first entry in PROMOTION_INDICATORS_RELATION.
        /// </summary>
        private FastString _currentPromotionIndicatorsContainerState = PanelIndicatorsContainerState.NoIndicators;
        private bool _isAuthenticated;
        private BonusDescription _bonusDescription;
        /// <summary>
        /// Number of collected bonuses in the current cycle, taken from the server's
        /// specialBonusCounter and incremented locally after each collect response; it selects the
        /// super bonus and the progress segment.
        /// </summary>
        private int _step;
        /// <summary>
        /// Id passed to CollectBonusClick when the player collects a normal bonus.
        /// </summary>
        private int _lastBonusId;
        /// <summary>
        /// Last whole-second value computed in Update, used to refresh the timer text about once
        /// per second instead of every frame.
        /// </summary>
        private long _prevSecondsTillNextFraction;
        private Animator _progressAnimator;
        /// <summary>
        /// Local clock time at which the countdown ends, recomputed on each UpdateBonusState from
        /// timeToNextBonus.
        /// </summary>
        private DateTime _bonusEndTime;
        /// <summary>
        /// True only in the waiting state; Update does nothing while it is false.
        /// </summary>
        private bool _isBonusRunning;
        private bool _isSuperBonus;
        /// <summary>
        /// True while the coin animation plays; SetBonusInternal then only stores the description
        /// and the animation callback applies it.
        /// </summary>
        private bool _isCollecting;
        private long _timeInverval;
        private CancellationTokenSource _cancellationTokenSource;
        private SceneObject _cointAnimationObject;
        private ProgressBar _currnetProgress;


        /// <summary>
        /// Events start as no-op delegates so they can be invoked without null checks; Dispose
        /// clears them.
        /// </summary>
        public event Action SnConnectClick = () => { };

        public event Action OpenFriendsClick = () => { };

        public event Action GiftsClick = () => { };

        public event Action<int> CollectBonusClick = a => { };

        /// <summary>
        /// Returns a task, but CollectBtnOnClicked invokes it without awaiting.
        /// </summary>
        public event Func<Task> PlaySuperBonusClick = () => Task.FromResult(Unit.Nothing);

        public BottomPanelV2(IHierarchicContentManager commonContentManager
            , string sceneName
            , CoinsAnimator coinsAnimator) : base("Panels/Bottom_new", sceneName, commonContentManager)
        {
            // Used by StartBonusCollecting to run the coin flight animation.
            _coinsAnimator = coinsAnimator;
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();

            // The sound is preloaded here so PlaySound during collection does not have to load it.
            _soundManager.PreloadSound(BONUS_SOUND_NAME);
            _soundManager.Load();

            _soundManager.Subscribe(_rightBtn);
            _rightBtn.Clicked += ConnectBtnOnClicked;
            _soundManager.Subscribe(_collectButton);
            _soundManager.Subscribe(_giftsBtn);
            _collectButton.Clicked += CollectBtnOnClicked;
            _collectButton.IsTouchable = false;
            _giftsBtn.Clicked += GiftsBtnOnClicked;
            _hyperPowerGrayButton.Clicked += () => OnPromotionIndicatorClicked(_hyperPowerGrayButton);
            _hyperPowerRedButton.Clicked += () => OnPromotionIndicatorClicked(_hyperPowerRedButton);
            
            // Both bars use a 0..1 range, matching the fraction computed in UpdateProgress.
            _progress.Numeric.Min = _progressOrange.Numeric.Min = 0;
            _progress.Numeric.Max = _progressOrange.Numeric.Max = 1;
            
            _progressOrange.Visible = false;
            // The plain bar starts as current, so ProgressBarState reads Default until it is set.
            _currnetProgress = _progress;

            _progressAnimator = new Animator();            
            // ResetBonus writes to _currnetProgress, so it has to run after the current bar is
            // assigned above.
            ResetBonus();
        }

        public void Initialize()
        {
            // A fresh token per activation; Deinitialize cancels it, so a cancelled token from an
            // earlier session does not carry over.
            _cancellationTokenSource = new CancellationTokenSource();
            ResetBonus();
            ResetGifts();
        }

        /// <summary>
        /// Cancels a pending StartBonusCollecting and removes a coin animation if one is still
        /// attached.
        /// </summary>
        public void Deinitialize()
        {
            _cancellationTokenSource.Cancel();

            if (_cointAnimationObject == null)
                return;

            _scene.RemoveChild(_cointAnimationObject, ComponentRemoveMode.AutoDispose);
            _cointAnimationObject = null;
        }

        public void ShowDecoration()
        {
            if (_decoration != null)
            {
                _decoration.PostStateMachineEvent("show");
            }
        }

        public void HideDecoration()
        {
            if (_decoration != null)
            {
                _decoration.PostStateMachineEvent("hide");
            }
        }

        /// <summary>
        /// Authenticated users get the friends state; otherwise a positive reward shows the
        /// connect-with-bonus state with its amount, and zero or a negative value shows the plain
        /// connect state.
        /// </summary>
        public void SetRightButton(bool isAuthenticated, long facebookRewardCoins = 0)
        {
            _isAuthenticated = isAuthenticated;
            if (isAuthenticated)
            {
                _rightBtn.PostStateMachineEvent(RightButtonState.Friends);
                return;
            }
            if (facebookRewardCoins > 0)
            {
                _rightBtn.PostStateMachineEvent(RightButtonState.FacebookConnectBonus);
                // The literal "$" before the brace is part of the label, so the text reads "+ $",
                // the formatted amount, then " BONUS".
                _bonusText.Text = $"+ ${facebookRewardCoins.ToCommaSeparatedString()} BONUS";
                return;
            }
            _rightBtn.PostStateMachineEvent(RightButtonState.FacebookConnect);
        }

        public void UpdateBonusAndGiftsIndicator(int numberOfItems)
        {
            // Ignored after disposal, since the scene elements may no longer be usable.
            if (IsDisposed)
                return;

            _tipgifts.SetTipCount(_numberGifts, numberOfItems);
        }

        public void ResetGifts()
        {
            _tipgifts.SetTipCount(_numberGifts, 0);
        }

        /// <summary>
        /// Builds a temporary scene on a thread-pool thread, takes its CoinsAnimation child and
        /// disposes the rest of the scene.
        /// </summary>
        private async Task<SceneObject> CreateCoinsAnimation()
        {
            var boardEndScene = await Task.Run(() =>
            {
                var animationRes = _contentManager.Load<SceneResource>("sceneCoins.object", null);
                // The scene id is chosen per screen aspect through CreateAspectSpecificName.
                var _currentLoadedScene = new SceneBuilder(Game, _contentManager)
                    .BuildSceneObject<SceneObject>(sceneId: FastString.Make(Game.DeviceScreen.CreateAspectSpecificName("Coins{0}")),
                        resource: animationRes);

                // Initialized on the worker thread, so the awaiting caller gets a ready scene.
                _currentLoadedScene.Initialize();

                return _currentLoadedScene;
            });

            var result = boardEndScene.FindById<SceneObject>(FastString.Make("CoinsAnimation"));
            // The animation is detached before its container is disposed, so the returned object
            // no longer belongs to that container.
            boardEndScene.RemoveChild(result, default(ComponentRemoveMode));
            boardEndScene.Dispose();

            return result;
        }

        /// <summary>
        /// Runs as async void, so callers cannot await it and exceptions are not returned to them;
        /// a bonus of 0 means use the stored BonusValue, which requires a bonus to have been set.
        /// </summary>
        public async void StartBonusCollecting(int bonus, IGameSession gameSession)
        {
            if (bonus == 0)
            {
                bonus = (int) _bonusDescription.BonusValue;
            }

            // Blocks SetBonusInternal from redrawing the bonus until the animation callback
            // finishes.
            _isCollecting = true;
            _collectButton.IsTouchable = false;
            
            _cointAnimationObject = await CreateCoinsAnimation();
            // Deinitialize may have run while the animation was loading; then the loaded object is
            // discarded and the panel is left as it is.
            if (_cancellationTokenSource.IsCancellationRequested)
            {
            	_cointAnimationObject.Dispose();
            	_cointAnimationObject = null;
            	_isCollecting = false;
            	return;
            }
            // The panel is drawn with order 1000 during the animation, so the flying coins appear
            // above other screens; the callback restores the saved order.
            var t = SceneObject.DrawOrder;
            SceneObject.DrawOrder = 1000;

            // Not awaited; the callback detaches the animation, recomputes the state from whatever
            // SetBonus stored meanwhile, and only then clears _isCollecting.
            _coinsAnimator.AnimateV2Async(_cointAnimationObject, bonus, gameSession, () =>
            {
                SceneObject.DrawOrder = t;
                _bonusAnimation.RemoveChild(_cointAnimationObject, ComponentRemoveMode.AutoDispose);
                _cointAnimationObject = null;
                UpdateBonusState();
                _isCollecting = false;
            });

            _soundManager.PlaySound(BONUS_SOUND_NAME, false);

            // Hides coin, wheel and glow and clears the shown flags, so the next ready state plays
            // the appearance animations again.
            _collectButton.IsTouchable = false;
            _bonusAnimation.PostStateMachineEvent(BonusAnimationState.AllHide);
            _coinShown = false;
            _wheelShown = false;
            _bonusAnimation.AddChild(_cointAnimationObject);
        }

        /// <summary>
        /// Re-applies the stored bonus; a ready state makes the collect button touchable again
        /// after CollectBtnOnClicked disabled it.
        /// </summary>
        public void BonusCollectingFailed()
        {
            UpdateBonusState();
            UpdateProgress();
        }

        /// <summary>
        /// Interpolates linearly from the bar's current value to the target, clamped to the bar's
        /// range, over a span of 1000; the setter reads _currnetProgress on each tick, so it writes
        /// into whichever bar is current at that moment.
        /// </summary>
        private void AnimateProgressTo(float value)
        {
            _progressAnimator.LinearInterpolation(1000,
                _currnetProgress.Numeric.Value,
                MathHelper.Clamp(value, _currnetProgress.Numeric.Min, _currnetProgress.Numeric.Max),
                f => { _currnetProgress.Numeric.Value = f; }, null);
        }
        
        /// <summary>
        /// Empty state: no fill, no coin or wheel, collect button hidden but touchable.
        /// </summary>
        private void ResetBonus()
        {
            _currnetProgress.Numeric.Value = 0;
            _bonusAnimation.PostStateMachineEvent(BonusAnimationState.AllHide);
            _collectButton.PostStateMachineEvent(CollectButtonState.HideButton);
            _collectButton.IsTouchable = true;
            _coinShown = false;
            _wheelShown = false;
        }

        /// <summary>
        /// A null response clears the bonus; isRecovery is stored for UpdateBonusState, where it
        /// forces the super bonus ready state.
        /// </summary>
        public void SetBonus(object bonusResponse = null, bool isRecovery = false)
        {
            if (IsDisposed)
            {
                return;
            }
            
            _isSuperBonusRecovery = isRecovery;
            
            if (bonusResponse == null)
            {
                SetBonusInternal(null);
                return;
            }

            BonusDescription bonusDescription = null;

            if (bonusResponse is UserBonusesResponse)
            {
                var ubr = bonusResponse as UserBonusesResponse;

                // Only the first SPECIAL_BONUS entry is used; with none, bonusDescription stays
                // null and the panel resets.
                var bonus = ubr.userBonuses.FirstOrDefault(b => b.bonusType == "SPECIAL_BONUS");
                if (bonus != null)
                {
                    var bonusInfo = bonus.bonusInfo;

                    // The interval arrives in minutes: 60 becomes 3600 seconds.
                    _timeInverval = bonusInfo.interval * 60;
                    bonusDescription = new BonusDescription
                    {
                        BonusId = bonus.bonusId,
                        BonusType = bonus.bonusType,
                        BonusInfo = bonusInfo,
                        BonusValue = bonus.bonusValue,
                        TimeInterval = _timeInverval
                    };
                    // The step comes from the server here, replacing the locally counted one.
                    _step = bonusInfo.specialBonusCounter;
                }
            }
            else if (bonusResponse is CollectBonusResponse)
            {
                var collectResponse = bonusResponse as CollectBonusResponse;

                var bonusInfo = collectResponse.bonusInfo;
                // A collect response without bonusInfo also leads to a null description and a
                // reset, but _step is not incremented.
                if (bonusInfo != null)
                {
                    _timeInverval = bonusInfo.interval * 60;
                    bonusDescription = new BonusDescription
                    {
                        BonusId = collectResponse.bonusId,
                        BonusType = collectResponse.bonusType,
                        BonusInfo = bonusInfo,
                        BonusValue = collectResponse.bonusValue,
                        TimeInterval = _timeInverval
                    };
                    _step++;
                                    
                }
            }
            else
            {
                // Any other response type is rejected rather than ignored.
                throw new NotSupportedException("BottomPanelV2 not supports bonus of type " + bonusResponse.GetType().FullName);
            }

            SetBonusInternal(bonusDescription);
        }

        /// <summary>
        /// Always stores the description; during a collection the redraw is left to the animation
        /// callback.
        /// </summary>
        private void SetBonusInternal(BonusDescription bonusDescription)
        {
            _bonusDescription = bonusDescription;
            if (!_isCollecting)
            {
                UpdateBonusState();
            }
        }

        private void UpdateBonusState()
        {
            if (!IsBonusSet)
            {
                ResetBonus();
                return;
            }

            var bonus = _bonusDescription;

            // Super bonus when the step equals SUPER_BONUS_ID or when restoring after a recovery.
            _isSuperBonus = _step == Bonuses.SuperBonus.SUPER_BONUS_ID || _isSuperBonusRecovery;
            _lastBonusId = bonus.BonusId;

            // A negative timeToNextBonus is treated as 0, so the end time is now and the bonus is
            // ready.
            _bonusEndTime = DateTime.Now +
                            TimeSpan.FromSeconds(Math.Max(bonus.BonusInfo.timeToNextBonus, 0));

            // Recovery goes to ready even with time left on the server timer.
            if (bonus.BonusInfo.timeToNextBonus > 0 && !_isSuperBonusRecovery)
            {
                GoToWaitingState();
            }
            else
            {
                GoToReadyState();
            }
        }
        
        private void UpdateProgress()
        {
            // Without a bonus nothing changes; an interval of 0 returns early and so avoids
            // dividing by zero.
            if (_bonusDescription == null || _bonusDescription.TimeInterval == 0)
            {
                return;
            }
            
            // Fraction of the interval already elapsed: with TimeInterval 3600 and 900 seconds
            // left, progress is (3600 - 900) / 3600 = 0.75.
            var timeLeft = _bonusEndTime - DateTime.Now;
            var progress =
                (float) ((_bonusDescription.TimeInterval - Math.Max(0, timeLeft.TotalSeconds)) /
                         _bonusDescription.TimeInterval);

            // A time left larger than the interval gives a negative fraction, which is kept; only
            // values over 1 or NaN are forced to 1.
            if (float.IsNaN(progress) || progress > 1)
            {
                progress = 1;
            }

            // The bar is split into five segments, one per step, with the step capped at 4: step 2
            // with 0.75 gives (2 + 0.75) / 5 = 0.55, and step 4 when complete gives 1.
            var newProgressValue = (Math.Min(_step, 4) + progress)/5f;
            AnimateProgressTo(newProgressValue);
        }

        /// <summary>
        /// Sets the running flag first so Update starts ticking the timer, and the collect button
        /// stays inactive until the ready state.
        /// </summary>
        private void GoToWaitingState()
        {
            _isBonusRunning = true;
            _collectButton.IsTouchable = false;
            UpdateProgress();

            if (_isSuperBonus)
            {
                GoToBonusWaitingState();
            }
            else
            {
                GoToCoinsWaitingState();
            }
        }

        /// <summary>
        /// Coin bonus countdown: message with the coin amount, an initial timer value, and the coin
        /// shown.
        /// </summary>
        private void GoToCoinsWaitingState()
        {
            _messageText.Text = $"{_bonusDescription.BonusValue.ToCommaSeparatedString()} FREE COINS IN";
            // The "hh" format shows only the hours part of the span, so a wait of a day or more
            // loses its days (90000 seconds prints 01:00:00).
            _bonusTimerText.Text = TimeSpan.FromSeconds(Math.Max(_bonusDescription.BonusInfo.timeToNextBonus, 0))
                .ToString(@"hh\:mm\:ss");
            _bonusAnimation.PostStateMachineEvent(BonusAnimationState.CoinAppearance);
            _coinShown = true;
            _collectButton.PostStateMachineEvent(CollectButtonState.ShowBonusTimer);
        }

        /// <summary>
        /// Super bonus countdown: the same timer text, with the wheel shown instead of the coin.
        /// </summary>
        private void GoToBonusWaitingState()
        {
            _messageText.Text = "SUPER BONUS IN";
            _bonusTimerText.Text = TimeSpan.FromSeconds(Math.Max(_bonusDescription.BonusInfo.timeToNextBonus, 0))
                .ToString(@"hh\:mm\:ss");
            _bonusAnimation.PostStateMachineEvent(BonusAnimationState.WheelAppearance);
            _wheelShown = true;
            _collectButton.PostStateMachineEvent(CollectButtonState.ShowBonusTimer);
        }

        /// <summary>
        /// Stops Update from ticking; once the end time has passed, the current interval part of
        /// the fill is 1.
        /// </summary>
        private void GoToReadyState()
        {
            _isBonusRunning = false;
            UpdateProgress();

            if (_isSuperBonus)
            {
                GoToBonusReadyState();
            }
            else
            {
                GoToCoinsReadyState();
            }
        }

        /// <summary>
        /// The coin appearance is posted only when it is not already shown, so returning from
        /// waiting does not replay it.
        /// </summary>
        private void GoToCoinsReadyState()
        {
            _collectButton.IsTouchable = true;

            if (!_coinShown)
            {
                _coinShown = true;
                _bonusAnimation.PostStateMachineEvent(BonusAnimationState.CoinAppearance);
            }

            _title.PostStateMachineEvent(CollectButtonTitleState.Collect);
            _collectButton.PostStateMachineEvent(CollectButtonState.ShowButtonAnimation);
            _bonusAnimation.PostStateMachineEvent(BonusAnimationState.GlowAppearance);
            _bonusAnimation.PostStateMachineEvent(BonusAnimationState.GlowRotation);
        }

        /// <summary>
        /// Same as the coin ready state, but the wheel is shown and spun and the title asks to play
        /// the super bonus.
        /// </summary>
        private void GoToBonusReadyState()
        {
            _collectButton.IsTouchable = true;

            if (!_wheelShown)
            {
                _wheelShown = true;
                _bonusAnimation.PostStateMachineEvent(BonusAnimationState.WheelAppearance);
            }

            _title.PostStateMachineEvent(CollectButtonTitleState.PlaySuperBonus);
            _collectButton.PostStateMachineEvent(CollectButtonState.ShowButtonAnimation);
            _bonusAnimation.PostStateMachineEvent(BonusAnimationState.GlowAppearance);
            _bonusAnimation.PostStateMachineEvent(BonusAnimationState.WheelRotation);
            _bonusAnimation.PostStateMachineEvent(BonusAnimationState.GlowRotation);
        }

        public void Update(GameTime time)
        {
            // Only a running countdown with a stored bonus is updated.
            if (!IsBonusSet || !_isBonusRunning)
            {
                return;
            }

            // Reaching the end time moves to ready, which clears _isBonusRunning and ends these
            // updates.
            if (_bonusEndTime <= DateTime.Now)
            {
                GoToReadyState();
                return;
            }

            // Guards the modulo below; with timeToNextBonus 0 the waiting state is not entered
            // from UpdateBonusState anyway.
            if (_bonusDescription.BonusInfo.timeToNextBonus == 0)
            {
                return;
            }

            var timeLeft = _bonusEndTime - DateTime.Now;
            
            // Whole seconds left modulo the original wait: with a wait of 3600 and 1799.6 seconds
            // left this is 1799, so it changes once per second.
            var secondsTillNextFraction =
                ((long) timeLeft.TotalSeconds % _bonusDescription.BonusInfo.timeToNextBonus);
            // Redraws only when that second changes or the last frame took longer than a second.
            if (_prevSecondsTillNextFraction ==
                secondsTillNextFraction && time.ElapsedTime.TotalSeconds <= 1)
            {
                return;
            }

            UpdateProgress();

            // Shows the local countdown, which replaces the initial text set in the waiting
            // states.
            _bonusTimerText.Text = timeLeft.ToString(@"hh\:mm\:ss");
            _prevSecondsTillNextFraction = secondsTillNextFraction;
        }

        /// <summary>
        /// One button serves both roles; the route is chosen by the flag stored in SetRightButton.
        /// </summary>
        private void ConnectBtnOnClicked()
        {
            if (_isAuthenticated)
            {
                OpenFriendsClick();
                return;
            }
            
            SnConnectClick();
        }

        private void GiftsBtnOnClicked()
        {
            GiftsClick();
        }

        private void CollectBtnOnClicked()
        {
            // Disabled immediately so a second click cannot fire the event twice before the state
            // is re-applied.
            _collectButton.IsTouchable = false;
            if (_isSuperBonus)
            {
                PlaySuperBonusClick();
                return;
            }

            CollectBonusClick(_lastBonusId);
        }

        /// <summary>
        /// After the base disposal, handler references are dropped so the panel keeps no
        /// subscribers alive.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (!disposing)
                return;

            SnConnectClick = null;
            OpenFriendsClick = null;
            GiftsClick = null;
            CollectBonusClick = null;
            PlaySuperBonusClick = null;
        }
        
        /// <summary>
        /// These helpers post raw events straight to the state machines; they do not update the
        /// tracked fields, so VisibleIndicators and ProgressBarState may then disagree with what is
        /// shown.
        /// </summary>
        public void PromotionIndicatorsContainer_HyperPowerRedButton()
        {
            _promotionIndicatorsContainer.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("hyper_power_red_button")));
        }

        public void PromotionIndicatorsContainer_None()
        {
            _promotionIndicatorsContainer.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("none")));
        }

        public void PromotionIndicatorsContainer_HyperPowerGrayButton()
        {
            _promotionIndicatorsContainer.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("hyper_power_gray_button")));
        }


        /// <summary>
        /// The "show_tooltip" event is the same one OnPromotionIndicatorClicked posts, but here
        /// without the single-tooltip guard.
        /// </summary>
        public void HyperPowerRedButton_Up()
        {
            _hyperPowerRedButton.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("up")));
        }

        public void HyperPowerRedButton_ShowTooltip()
        {
            _hyperPowerRedButton.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("show_tooltip")));
        }

        public void HyperPowerGrayButton_Up()
        {
            _hyperPowerGrayButton.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("up")));
        }

        public void HyperPowerGrayButton_ShowTooltip()
        {
            _hyperPowerGrayButton.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("show_tooltip")));
        }

        public void BiggerIsBetterIndicator_Init()
        {
            _biggerIsBetterIndicator.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("init")));
        }

        public void BiggerIsBetterIndicator_Show()
        {
            _biggerIsBetterIndicator.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("show")));
        }

        public void Tipgifts_Little()
        {
            _tipgifts.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("little")));
        }

        public void Tipgifts_Medium()
        {
            _tipgifts.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("medium")));
        }

        public void Tipgifts_Hide()
        {
            _tipgifts.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("hide")));
        }

        public void Tipgifts_Long()
        {
            _tipgifts.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("long")));
        }

        /// <summary>
        /// These three events are the same ones used for the Friends, FacebookConnect and
        /// FacebookConnectBonus states, but calling them leaves _isAuthenticated unchanged, so the
        /// click keeps its previous route.
        /// </summary>
        public void RightBtn_Up2()
        {
            _rightBtn.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("up2")));
        }

        public void RightBtn_Up()
        {
            _rightBtn.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("up")));
        }

        public void RightBtn_Up3()
        {
            _rightBtn.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("up3")));
        }

        /// <summary>
        /// Collect button helpers do not change IsTouchable; that is set only by the bonus state
        /// methods.
        /// </summary>
        public void CollectButton_BonusTimerGoToButton()
        {
            _collectButton.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("bonus_timer_go_to_button")));
        }

        public void CollectButton_Up()
        {
            _collectButton.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("up")));
        }

        public void CollectButton_ShowButtonAnim()
        {
            _collectButton.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("show_button_anim")));
        }

        public void CollectButton_ShowBonusTimer()
        {
            _collectButton.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("show_bonus_timer")));
        }

        public void CollectButton_HideButton()
        {
            _collectButton.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("hide_button")));
        }

        public void CollectButton_HideButtonAnim()
        {
            _collectButton.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("hide_button_anim")));
        }

        public void Title_Collect()
        {
            _title.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("collect")));
        }

        public void Title_PlaySuperBonus()
        {
            _title.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("play_super_bonus")));
        }

        public void TimerMessageStates_CoinsBonusMessage()
        {
            _timerMessageStates.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("coins_bonus_message")));
        }

        public void TimerMessageStates_SuperBonusMessage()
        {
            _timerMessageStates.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("super_bonus_message")));
        }

        /// <summary>
        /// Posting these events does not set _coinShown or _wheelShown, so the ready states may
        /// post an appearance again.
        /// </summary>
        public void BonusAnimation_GlowAppearance()
        {
            _bonusAnimation.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("glow_appearance")));
        }

        public void BonusAnimation_GlowRotation()
        {
            _bonusAnimation.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("glow_rotation")));
        }

        public void BonusAnimation_GlowHide()
        {
            _bonusAnimation.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("glow_hide")));
        }

        public void BonusAnimation_HideCoinWheelGlow()
        {
            _bonusAnimation.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("hide_coin_wheel_glow")));
        }

        public void BonusAnimation_CoinAppearance()
        {
            _bonusAnimation.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("coin_appearance")));
        }

        public void BonusAnimation_WheelRotation()
        {
            _bonusAnimation.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("wheel_rotation")));
        }

        public void BonusAnimation_WheelAppearance()
        {
            _bonusAnimation.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("wheel_appearance")));
        }

        /// <summary>
        /// Unlike ShowDecoration and HideDecoration, these helpers do not check _decoration for
        /// null.
        /// </summary>
        public void Decoration_Init()
        {
            _decoration.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("init")));
        }

        public void Decoration_Hide()
        {
            _decoration.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("hide")));
        }

        public void Decoration_Show()
        {
            _decoration.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("show")));
        }

        /// <summary>
        /// Three rows pairing each container state name with its enum value; both directions of
        /// VisibleIndicators search this table.
        /// </summary>
        private static readonly Tuple<FastString, PromotionIndicatorsGroup>[] PROMOTION_INDICATORS_RELATION =
        {
            new Tuple<FastString, PromotionIndicatorsGroup>(PanelIndicatorsContainerState.NoIndicators,
                PromotionIndicatorsGroup.None),
            new Tuple<FastString, PromotionIndicatorsGroup>(PanelIndicatorsContainerState.HyperPowerGray,
                PromotionIndicatorsGroup.HyperPowerGray),
            new Tuple<FastString, PromotionIndicatorsGroup>(PanelIndicatorsContainerState.HyperPowerRed,
                PromotionIndicatorsGroup.HyperPowerRed)
        };

        /// <summary>
        /// The names match the strings posted by the PromotionIndicatorsContainer_* helpers.
        /// </summary>
        private static class PanelIndicatorsContainerState
        {
            public static readonly FastString NoIndicators = FastString.Make("none");
            public static readonly FastString HyperPowerRed = FastString.Make("hyper_power_red_button");
            public static readonly FastString HyperPowerGray = FastString.Make("hyper_power_gray_button");
        }

        /// <summary>
        /// Friends maps to "up", the plain connect to "up2" and the connect-with-bonus to "up3",
        /// matching the RightBtn_* helpers.
        /// </summary>
        private static class RightButtonState
        {
            public static readonly FastString Friends = FastString.Make("up");
            public static readonly FastString FacebookConnect = FastString.Make("up2");
            public static readonly FastString FacebookConnectBonus = FastString.Make("up3");
        }

        private static class CollectButtonState
        {
            public readonly static FastString HideButton = FastString.Make("hide_button");
            public readonly static FastString ShowButtonAnimation = FastString.Make("show_button_anim");
            public readonly static FastString ShowBonusTimer = FastString.Make("show_bonus_timer");
        }

        private static class CollectButtonTitleState
        {
            public readonly static FastString Collect = FastString.Make("collect");
            public readonly static FastString PlaySuperBonus = FastString.Make("play_super_bonus");
        }

        /// <summary>
        /// AllHide is the event that hides coin, wheel and glow at once.
        /// </summary>
        private static class BonusAnimationState
        {
            public readonly static FastString GlowAppearance = FastString.Make("glow_appearance");
            public readonly static FastString GlowRotation = FastString.Make("glow_rotation");
            public readonly static FastString CoinAppearance = FastString.Make("coin_appearance");
            public readonly static FastString WheelRotation = FastString.Make("wheel_rotation");
            public readonly static FastString WheelAppearance = FastString.Make("wheel_appearance");
            public readonly static FastString AllHide = FastString.Make("hide_coin_wheel_glow");
        }

        #region fields
        /// <summary>
        /// Whether the coin appearance has been posted since the last hide; it keeps the ready
        /// state from replaying it.
        /// </summary>
        bool _coinShown;

        bool _wheelShown;

        /// <summary>
        /// Overwritten by every SetBonus call, so recovery lasts only until the next response
        /// arrives.
        /// </summary>
        private bool _isSuperBonusRecovery = false;

        /// <summary>
        /// This task shows promotion indicator's tooltip. Only one instance of task is allowed.
        /// </summary>
        private Task _indicatorShowingTooltipTask;

        /// <summary>
        /// Scene element references, resolved by id in InitializeComponents.
        /// </summary>
        protected SceneObject _promotionIndicatorsContainer;
        protected SceneObject _biggerIsBetterIndicator;
        protected SceneObject _tipgifts;
        protected Button _rightBtn;
        protected Button _giftsBtn;
        protected Button _collectButton;
        protected ProgressBar _progressOrange;
        protected ProgressBar _progress;
        protected SceneObject _bonusAnimation;
        protected SceneObject _decoration;
        protected Button _hyperPowerRedButton;
        protected Button _hyperPowerGrayButton;
        protected SceneObject _gifts;
        protected TextSceneObject _bonusText;
        protected SceneObject _title;
        protected SceneObject _timerMessageStates;
        protected TextSceneObject _numberGifts;
        protected TextSceneObject _bonusTimerText;
        protected TextSceneObject _messageText;

        /// <summary>
        /// Nested lookups search inside parents found earlier, so the container, tips and buttons
        /// must be resolved before their children.
        /// </summary>
        protected override void InitializeComponents()
        {
            _promotionIndicatorsContainer = _sceneObject.FindById<SceneObject>(FastString.Make("PromotionIndicatorsContainer"));
            _biggerIsBetterIndicator = _sceneObject.FindById<SceneObject>(FastString.Make("BiggerIsBetterIndicator"));
            _tipgifts = _sceneObject.FindById<SceneObject>(FastString.Make("Tipgifts"));
            _rightBtn = _sceneObject.FindById<Button>(FastString.Make("RightBtn"));
            _giftsBtn = _sceneObject.FindById<Button>(FastString.Make("GiftsBtn"));
            _collectButton = _sceneObject.FindById<Button>(FastString.Make("CollectButton"));
            _progressOrange = _sceneObject.FindById<ProgressBar>(FastString.Make("ProgressOrange"));
            _progress = _sceneObject.FindById<ProgressBar>(FastString.Make("Progress"));
            _bonusAnimation = _sceneObject.FindById<SceneObject>(FastString.Make("BonusAnimation"));
            _decoration = _sceneObject.FindById<SceneObject>(FastString.Make("Decoration"));
            _hyperPowerRedButton = _promotionIndicatorsContainer.FindById<Button>(FastString.Make("HyperPowerRedButton"));
            _hyperPowerGrayButton = _promotionIndicatorsContainer.FindById<Button>(FastString.Make("HyperPowerGrayButton"));
            _gifts = _tipgifts.FindById<SceneObject>(FastString.Make("Gifts"));
            _bonusText = _rightBtn.FindById<TextSceneObject>(FastString.Make("BonusText"));
            _title = _collectButton.FindById<SceneObject>(FastString.Make("Title"));
            _timerMessageStates = _collectButton.FindById<SceneObject>(FastString.Make("TimerMessageStates"));
            _numberGifts = _gifts.FindById<TextSceneObject>(FastString.Make("NumberGifts"));
            _bonusTimerText = _timerMessageStates.FindById<TextSceneObject>(FastString.Make("BonusTimerText"));
            _messageText = _timerMessageStates.FindById<TextSceneObject>(FastString.Make("MessageText"));

            // The base call comes after the lookups, so the references are already set when it
            // runs.
            base.InitializeComponents();
        }
        #endregion // #Fields

        #region Methods
        /// <summary>
        /// Shows the tooltip of the clicked promotion indicator.
        /// </summary>
        private async void OnPromotionIndicatorClicked(Button button)
        {
            // Only one tooltip at a time; clicks while one is showing are ignored.
            if (_indicatorShowingTooltipTask != null) //already shows tooltip
                return;

            _indicatorShowingTooltipTask = button.PostStateMachineEventAsync(FastString.Make("show_tooltip"));
            await _indicatorShowingTooltipTask;
            // Cleared after the tooltip's event completes, so the next click can show a tooltip
            // again.
            _indicatorShowingTooltipTask = null;
        }

        #endregion //Methods
    }
}
