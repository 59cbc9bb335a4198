/*
 * Runs the slot footer for a multiplier free-spin mode, in which a second footer scene replaces
 * the regular one. The regular scene is wrapped in a new root, and the indicator is moved into the
 * free-spins scene. SetAdditionalFreeSpinsMode switches between the two scenes. SetWin feeds wins
 * into a chain of animations on FooterWithMultiplierView: the multiplier effect, then the win
 * count-up. When the view raises AnimationDone, OnAnimationDone writes the accumulated free-spin
 * total back into the base footer. Multiplier changes and wins step through
 * MultiplierSoundComponent, so each win moves the next multiplier sound one step along its cycle.
 */
using System;
using Evtero;
using Evtero.States;
using Evtero.Scene;
using Evtero.Events;
using static Plugin.Common.Slot.Events.FooterEvents;
using Plugin.Common.Slot.Footer.SpinButtons;
using Slots.Common;

namespace Plugin.Common.Slot.Footer
{
    public class FooterWithMultiplier : SpinStopFooter
    {
        /// <summary>
        /// The original footer scene passed to the constructor, kept after Scene is replaced by a
        /// new wrapping root.
        /// </summary>
        protected readonly SceneObject _regularFooter;
        protected readonly SceneObject _freeSpinsFooter;

        protected readonly FooterWithMultiplierView _view;
        private readonly SpinButtonView _spinButton;

        protected readonly MultiplierSoundComponent _soundComponent;

        /// <summary>
        /// True between SetAdditionalFreeSpinsMode(true) and SetAdditionalFreeSpinsMode(false).
        /// StartWinAnimstion does nothing while it is false.
        /// </summary>
        protected bool _isAdditionalfreespinMode;
        
        /// <summary>
        /// Last win passed to SetWin in free-spin mode. OnAnimationDone clears the view's win text
        /// when this is zero.
        /// </summary>
        private long _currentWin;
        /// <summary>
        /// The free-spin total taken from the freeSpinsAmount argument of SetWin, not summed here.
        /// </summary>
        protected long _totalWin;

        private SceneObject _indicatorObj;
        /// <summary>
        /// Indicator position saved before it is moved into the holder. It is restored when the
        /// free-spin mode ends.
        /// </summary>
        protected Vector2D _indicatorPosition;
        /// <summary>
        /// Set by MoveIndicator when the free-spins scene has an indicator holder. Only then is the
        /// indicator repositioned when the mode changes.
        /// </summary>
        protected bool _isHasPlaceholderForIndicator;

        public FooterWithMultiplier(SceneObject footerSceneObject, bool autoSpinEnabled, bool isMaxBetEnabled, SceneObject freeSpinsScene, MultiplierSoundComponent soundComponent, FooterWithMultiplierView view, IEventAggregator eventAggregator)
            : base(footerSceneObject, autoSpinEnabled, isMaxBetEnabled, eventAggregator)
        {
            _regularFooter = Scene;

            _freeSpinsFooter = freeSpinsScene;
            // The free-spins footer starts hidden. ShowFreeSpinsFooter reveals it.
            Utils.SetVisibility(_freeSpinsFooter, false);

            _soundComponent = soundComponent;

            // The free-spins scene has its own spin button. Its clicks go to the same DoClick and
            // DoLongClick handlers as the regular button.
            _spinButton = SpinButtonViewHelper.CreateSpinButtonView(_freeSpinsFooter);
            _spinButton.Click += DoClick;
            _spinButton.LongClick += DoLongClick;


            // Runs before Scene is replaced, while _regularFooter still holds the original footer
            // with its indicator.
            MoveIndicator(_regularFooter, _freeSpinsFooter);

            Utils.CenterScene(_freeSpinsFooter, _freeSpinsFooter.Game);

            _view = view;
            _view.AnimationDone += OnAnimationDone;

            // Scene becomes a fresh root holding the regular footer. The free-spins scene is not a
            // child of it; FooterWithMultiplierComponent adds that scene to the game scene
            // separately.
            Scene = new SceneObject(footerSceneObject.Game, footerSceneObject.ContentManager);
            Scene.AddChild(_regularFooter);
        }

        /// <summary>
        /// Convenience overload that builds the default view over the free-spins scene.
        /// </summary>
        public FooterWithMultiplier(SceneObject footerSceneObject, bool autoSpinEnabled, bool isMaxBetEnabled, SceneObject freeSpinsScene, MultiplierSoundComponent soundComponent, IEventAggregator eventAggregator)
            : this(footerSceneObject, autoSpinEnabled, isMaxBetEnabled, freeSpinsScene, soundComponent, new FooterWithMultiplierView(freeSpinsScene), eventAggregator)
        {
        }


        /// <summary>
        /// Final step of a win. It runs after the view's coin count-up, or directly from
        /// StartWinAnimstion for a zero win. It calls base.SetWin rather than the override, so no
        /// new animation is started.
        /// </summary>
        void OnAnimationDone()
        {
            if (_currentWin == 0)
            {
                _view.Win = 0;
            }
            _view.TotalWin = _totalWin;
            base.SetWin(_totalWin);
        }

        #region Button state machine states

        /// <summary>
        /// Each state override applies the base state, then mirrors it onto the free-spins spin
        /// button so both buttons agree.
        /// </summary>
        public override void ToIdleSpin()
        {
            base.ToIdleSpin();

            _spinButton.ToEnabledSpin();
        }

        public override void ToBusySpin()
        {
            base.ToBusySpin();

            _spinButton.ToDisabledSpin();
        }

        public override void ToIdleStop()
        {
            base.ToIdleStop();

            _spinButton.ToEnabledStop();
        }

        public override void ToBusyStop()
        {
            base.ToBusyStop();

            _spinButton.ToDisabledStop();
        }

        #endregion

       
        #region IFooter API implementation

        public override void SetAdditionalFreeSpinsMode(bool enable)
        {
            if (enable)
            {
                _isAdditionalfreespinMode = true;

                if (_isHasPlaceholderForIndicator)
                {
                    // Inside the holder the indicator sits at the holder's origin.
                    _indicatorObj.Model.Position = Vector2D.Zero;
                }

                
                ShowFreeSpinsFooter();
            }
            else
            {
                _isAdditionalfreespinMode = false;

                // The next free-spin session starts its multiplier sounds from the first one
                // again.
                _soundComponent.ResetToFirstSound();

                if (_isHasPlaceholderForIndicator)
                {
                    _indicatorObj.Model.Position = _indicatorPosition;
                }
                HideFreeSpinsFooter();
                // Pushes the accumulated free-spin total into the base footer's win. The view's
                // total is then cleared for the next session.
                base.SetWin(_totalWin);
                _currentWin = 0;
                _view.TotalWin = 0;
            }
        }

        protected void ShowFreeSpinsFooter()
        {
            Utils.SetVisibility(_regularFooter, false);
            Utils.SetVisibility(_freeSpinsFooter, true);
        }

        protected virtual void HideFreeSpinsFooter()
        {
            Utils.SetVisibility(_regularFooter, true);
            Utils.SetVisibility(_freeSpinsFooter, false);
        }

        public override void SetFreeSpinsCounter(int counter, long totalFreeSpins, int increasingFreeSpinMultiplier = 1)
        {
            base.SetFreeSpinsCounter(counter, totalFreeSpins, increasingFreeSpinMultiplier);

            SetMultiplierCount(increasingFreeSpinMultiplier);
        }

        public override void SetBalance(long balance)
        {
            base.SetBalance(balance);

            _view.Balance = balance;
        }

        /// <summary>
        /// Writes only to the view's total-win text and does not call the base method.
        /// </summary>
        public override void SetTotalWin(long totalWin)
        {
            _view.TotalWin = totalWin;
        }

        /// <summary>
        /// Shows the new multiplier on the fire label and restarts its animation. It restarts the
        /// current multiplier sound, which PlayWinSound may have advanced.
        /// </summary>
        protected virtual void SetMultiplierCount(long count)
        {
            _view.MultiplierOnFire = count;
            _view.ShowFire();
            
            _soundComponent.StopCurrentSound();
            _soundComponent.PlayCurrentSound();
        }

        public override void SetInitMultiplierCount(int count)
        {
            _view.MultiplierOnPanel = count;
        }

        public override void SetWin(long win, long freeSpinsAmount = 0)
        {
            base.SetWin(win, freeSpinsAmount);

            // The base footer shows the win first. The multiplier animation below only runs in
            // additional free-spin mode.
            StartWinAnimstion(win, freeSpinsAmount);
        }

        protected virtual void StartWinAnimstion(long win, long freeSpinsAmount)
        {
            if (_isAdditionalfreespinMode)
            {
                _currentWin = win;
                _totalWin = freeSpinsAmount;
                if (win != 0)
                {
                    PlayWinSound();

                    var fullWin = win;
                    // The view first shows the win before the multiplier, then animates to the
                    // full amount. For example, a win of 300 at multiplier 3 shows 100 and then
                    // counts to 300. Integer division drops any remainder.
                    win = fullWin/_view.MultiplierOnFire;

                    _view.Win = win;

                    var startAnim = new Action(() => _view.SetWinWithAnimation(fullWin));

                    // The extra multiply animation runs only for a multiplier above 1. At 1 the
                    // full win is animated at once.
                    if (_view.MultiplierOnFire > 1)
                    {
                        _view.MultiplyWin(startAnim);
                    }
                    else
                    {
                        startAnim();
                    }
                    
                }
                else
                {
                    // A zero win skips the animation but still finishes through OnAnimationDone,
                    // which clears the win text.
                    OnAnimationDone();
                }
            }
        }
#endregion

        protected virtual void PlayWinSound()
        {
            _soundComponent.StopCurrentSound();
            // Stops the current sound and moves to the next one without playing it. The next
            // PlayCurrentSound call, from SetMultiplierCount, plays the advanced sound.
            _soundComponent.GoToNextSound();
        }

        
        private void MoveIndicator(ComplexGameComponent source, SceneObject dest)
        {
            _indicatorObj = source.FindById<SceneObject>("indicator");

            if (_indicatorObj != null)
            {
                // The iPad layout uses a differently named holder.
                var parentObj = dest.FindById<SceneObject>(Utils.IsIPad ? "indicator_holder_iPad" : "indicator_holder");
                if (parentObj != null)
                {
                    _isHasPlaceholderForIndicator = true;
                    _indicatorPosition = _indicatorObj.Model.Position;

                    parentObj.AddChild(_indicatorObj);
                }
                else
                {
                    _isHasPlaceholderForIndicator = false;
                    // With no holder, the indicator is centred horizontally on the destination.
                    // For example, a destination at X 0 with width 1000 and an indicator of width
                    // 200 gives X = 0 + 500 - 100 = 400. Y is kept.
                    float indicatorHoderWidth = dest.Model.Size.Width * 0.5f;
                    float indicatorWidth = _indicatorObj.Model.Size.Width * 0.5f;

                    _indicatorObj.Model.Position = new Vector2D(
                        dest.Model.Position.X + indicatorHoderWidth - indicatorWidth,
                        _indicatorObj.Model.Position.Y);
                    _indicatorObj.DrawOrder = 0;

                    if (Utils.IsIPad)
                    {
                        // On iPad the indicator is also raised by its own height.
                        _indicatorObj.Model.Position -= new Vector2D(0, _indicatorObj.Model.Size.Height);
                    }

                    dest.AddChild(_indicatorObj);
                }
            }
        }
    }
}
