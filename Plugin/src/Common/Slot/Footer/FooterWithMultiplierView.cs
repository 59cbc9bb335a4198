/*
 * Drives the text and animations of the multiplier free-spins footer scene. The constructor looks
 * up labels, star effects and animation states by id. The properties write formatted numbers into
 * the labels. The footer drives a chain of animations, each started when the previous
 * state-machine action raises Done: MultiplyWin, then SetWinWithAnimation, then AddCoins. AddCoins
 * counts the balance and total win up in parallel and raises AnimationDone at the end. ShowFire
 * animates a multiplier change and copies it to the panel labels after the background delay.
 */
using System;
using System.Collections.Generic;
using MiniGame.Windows.MiniGame;
using Evtero;
using Evtero.Actions;
using Evtero.Events;
using Evtero.Scene;
using Evtero.States;

namespace Plugin.Common.Slot.Footer
{
    public class FooterWithMultiplierView
    {
        #region Fields

        /// <summary>
        /// Duration passed to each IncrementingDigitAction in BuildAddPointsAction.
        /// </summary>
        protected const int IncrementingDigitActionDuration = 1000;

        /// <summary>
        /// Starts as a placeholder activator so the first AddCoins can call Stop on it. Each
        /// AddCoins replaces it.
        /// </summary>
        protected ActionActivator _actionActivator = new ActionActivator(new ManualFramePulse());

        /// <summary>
        /// Every object with id multiplier_text. All of them show the same panel multiplier.
        /// </summary>
        private readonly List<TextSceneObject> _multiplierTexts;
        private readonly TextSceneObject _balanceText;
        protected readonly TextSceneObject _winText;
        private readonly TextSceneObject _totalWinText;
        private readonly TextSceneObject _multiplierTextOnFire;

        private readonly SceneObject _multiplierBackground;
        private readonly SceneObject _multiplierFireAnimation;
        private readonly SceneObject _multiplyWinAnimation;
        private readonly SceneObject _multiplierStars;
        private readonly SceneObject _winStars;
        private readonly SceneObject _totalWinStars;

        /// <summary>
        /// Enter action of the anim state of the multiply-win animation. Its Done event triggers
        /// the MultiplyWin callback.
        /// </summary>
        private readonly AbstractIntervalAction _myltiplyWinAnimationAction;
        private readonly AbstractIntervalAction _winStarsAnimationAction;
        /// <summary>
        /// Enter action of the background's anim_0 state. ShowFire waits on it before updating the
        /// panel multiplier.
        /// </summary>
        private readonly AbstractIntervalAction _multiplierBackgroundDelayAction;

        protected long _win;
        private long _totalWin;
        private long _multiplierOnFire;
        private long _balance;
        private long _multiplierOnPanel;

        #endregion

        #region Properties

        /// <summary>
        /// Prefix for the fire multiplier text, for example "MULTIPLIER = X3". Subclasses may
        /// change it. The panel text always uses "X".
        /// </summary>
        protected virtual string MultiplierSymbol { get { return "X"; } }

        #endregion

        #region Constructors

        public FooterWithMultiplierView(SceneObject footerSceneObject)
        {
            if (footerSceneObject == null)
            {
                throw new ArgumentNullException("footerSceneObject");
            }

            _multiplyWinAnimation = footerSceneObject.FindById<SceneObject>("multiplier_text_anim");
            _myltiplyWinAnimationAction = _multiplyWinAnimation.StateMachine.FindStateById("anim").EnterAction;

            _multiplierTexts = footerSceneObject.FindAllById<TextSceneObject>("multiplier_text");
            _balanceText = footerSceneObject.FindById<TextSceneObject>("balance_text");
            _winText = footerSceneObject.FindById<TextSceneObject>("win_text");
            _totalWinText = footerSceneObject.FindById<TextSceneObject>("total_win_text");
            _multiplierFireAnimation = footerSceneObject.FindById<SceneObject>("multiplyLabel");

            _multiplierBackground = footerSceneObject.FindById<SceneObject>("multiplier_bg");
            _multiplierBackgroundDelayAction = _multiplierBackground.StateMachine.FindStateById("anim_0").EnterAction;

            _multiplierStars = footerSceneObject.FindById<SceneObject>("stars_0");
            _winStars = footerSceneObject.FindById<SceneObject>("stars_1");
            _totalWinStars = footerSceneObject.FindById<SceneObject>("stars_2");

            _winStarsAnimationAction = _winStars.StateMachine.FindStateById("show").EnterAction;

            _multiplierTextOnFire = _multiplierFireAnimation.FindById<TextSceneObject>("multiplierText");

            // MultiplierOnFire starts at 1 because the footer divides the win by it.
            Balance = TotalWin = Win = MultiplierOnPanel = 0;
            MultiplierOnFire = 1;
        }

        #endregion

        #region Public section

        public long Balance
        {
            get { return _balance; }
            set
            {
                _balance = value;
                _balanceText.TextLineRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(_balance);
            }
        }

        public long MultiplierOnFire
        {
            get { return _multiplierOnFire; }
            set
            {
                _multiplierOnFire = value;
                _multiplierTextOnFire.TextLineRenderer.Text =
                    string.Format("MULTIPLIER = {0}{1}", MultiplierSymbol, _multiplierOnFire);
            }
        }

        public long MultiplierOnPanel
        {
            get { return _multiplierOnPanel; }
            set
            {
                _multiplierOnPanel = value;
                // Zero or negative values blank the panel labels. A value of 3 shows "X3" on each
                // label.
                var text = (value > 0) ? ("X" + _multiplierOnPanel) : string.Empty;
                foreach (var mTxt in _multiplierTexts)
                {
                    mTxt.TextLineRenderer.Text = text;
                }
            }
        }

        public long TotalWin
        {
            get { return _totalWin; }
            set
            {
                _totalWin = value;
                _totalWinText.TextLineRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(_totalWin);
            }
        }

        public long Win
        {
            get { return _win; }
            set
            {
                _win = value;
                _winText.TextLineRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(_win);
            }
        }

        public void SetWinWithAnimation(long value)
        {
            // Subscribes once to the win stars' show action. When it finishes, the coins are
            // counted into balance and total win.
            Utils.SubscribeFireOnceEvent(x => _winStarsAnimationAction.Done += x, x => _winStarsAnimationAction.Done -= x,
                                         () => AddCoins(value));

            // Posting default, then show, restarts the star effect even if it was already showing.
            _winStars.StateMachine.PostEvent(new ParamEvent<FastString>("default"));
            _winStars.StateMachine.PostEvent(new ParamEvent<FastString>("show"));
            // The win text jumps to the full value at once. Only balance and total win are counted
            // up.
            Win = value;
        }

        public event Action AnimationDone = () => { };

        #endregion

        #region Private section

        private void AddCoins(long value)
        {   
            // Restarts the total-win star effect alongside the count-up.
            _totalWinStars.StateMachine.PostEvent(new ParamEvent<FastString>("default"));
            _totalWinStars.StateMachine.PostEvent(new ParamEvent<FastString>("show"));

            // Built before the fields change, so the count runs from the current values to current
            // + value.
            var addPointsAction = BuildAddPointsAction(value);

            Action onAnimDone = null;
            onAnimDone = () =>
            {
                AnimationDone();
                // The handler removes itself so AnimationDone fires once per AddCoins.
                addPointsAction.Done -= onAnimDone;
            };
            addPointsAction.Done += onAnimDone;

            // Stops any count-up still running. The next two assignments write the current field
            // values back into the texts, replacing digits an interrupted animation left midway.
            _actionActivator.Stop();

            TotalWin = _totalWin;
            Balance = _balance;

            _actionActivator = new ActionActivator(_totalWinText.Game, addPointsAction);
            _actionActivator.Start();

            // The fields are updated at once to the end values, while the labels catch up through
            // the animation. For example, a balance of 1000 with value 300 is stored as 1300 and
            // animates from 1000 to 1300.
            _balance += value;
            _totalWin += value;
        }

        protected virtual AbstractIntervalAction BuildAddPointsAction(long value)
        {
            // The balance and total counters run in parallel for the same duration.
            var balanceIncrementingDigitAnimation = new IncrementingDigitAction(_balanceText, _balance, _balance + value, IncrementingDigitActionDuration);
            var totalWinIncrementingDigitAnimation = new IncrementingDigitAction(_totalWinText, _totalWin, _totalWin + value, IncrementingDigitActionDuration);

            return new ParallelAction(totalWinIncrementingDigitAnimation, balanceIncrementingDigitAnimation);
        }

        public void ShowFire()
        {
            // The panel labels take the new multiplier only after the background's anim_0 action
            // finishes, so they change in step with the animation.
            Utils.SubscribeFireOnceEvent(x => _multiplierBackgroundDelayAction.Done += x, x => _multiplierBackgroundDelayAction.Done -= x,
                                         () => MultiplierOnPanel = MultiplierOnFire);

            _multiplierBackground.StateMachine.PostEvent(new ParamEvent<FastString>("default"));
            _multiplierBackground.StateMachine.PostEvent(new ParamEvent<FastString>("anim_0"));

            _multiplierFireAnimation.StateMachine.PostEvent(new ParamEvent<FastString>("hide"));
            _multiplierFireAnimation.StateMachine.PostEvent(new ParamEvent<FastString>("anim"));
        }

        public void MultiplyWin(Action callback)
        {

            // Subscribes the callback once to the multiply-win animation's completion.
            // FooterWithMultiplier passes the step that starts SetWinWithAnimation.
            Utils.SubscribeFireOnceEvent(x => _myltiplyWinAnimationAction.Done += x, x => _myltiplyWinAnimationAction.Done -= x,
                                         callback);

            _multiplierBackground.StateMachine.PostEvent(new ParamEvent<FastString>("anim_1"));

            _multiplierStars.StateMachine.PostEvent(new ParamEvent<FastString>("default"));
            _multiplierStars.StateMachine.PostEvent(new ParamEvent<FastString>("show"));

            _multiplyWinAnimation.StateMachine.PostEvent(new ParamEvent<FastString>("default"));
            _multiplyWinAnimation.StateMachine.PostEvent(new ParamEvent<FastString>("anim"));
        }

        #endregion
    }
}
