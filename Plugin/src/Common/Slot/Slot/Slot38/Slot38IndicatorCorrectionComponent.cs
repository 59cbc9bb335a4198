/*
 * Moves the footer's free-spins indicator sideways depending on whether the next spin is a gift.
 * Run is called when the slot starts and reads the current or last spin result. During free spins
 * the indicator is shifted left for a regular spin and back right for a gift spin, and it is
 * hidden after each shift. The next spin request makes it visible again. _isIndicatorMovedLeft
 * records the current side, so each shift happens once per change.
 */
using Evtero;
using Evtero.Scene;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.Footer;
using ReelsEngine;

using ReelsEngine.BaseGame;

namespace Plugin.Common.Slot.Slot.Slot38
{
    internal class Slot38IndicatorCorrectionComponent : EnvironmentComponent, IRunnerComponent
    {
        private BaseReelsGame _reelsGame;
        private ResponseWrapper _responseWrapper;
        private IReelsConfig _reelConfig;
        private FooterComponent _footer;

        /// <summary>
        /// Divisor applied to the slot width. With a SlotSize.X of 1170 the indicator moves by 1170
        /// / 11.7 = 100 units.
        /// </summary>
        private float _correctionCoefficient = 11.7f;
        private bool _isIndicatorMovedLeft;
        private bool _isIpad;
        private SceneObject _freeSpinsIndicator;

        /// <summary>
        /// Mirrors the indicator's visibility so OnSpin writes Visible only when a shift had hidden
        /// it.
        /// </summary>
        private bool _isIndicatorVisible = true;

        public Slot38IndicatorCorrectionComponent(FooterComponent footer, bool isIpad)
        {
            _footer = footer;
            _isIpad = isIpad;
        }

        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            _reelConfig = environment.ReelConfig;
        }

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _reelsGame = context.ReelsGame;
            _responseWrapper = context.ResponseWrapper;
        }

        public override void Initialize()
        {
            base.Initialize();
            _freeSpinsIndicator = _footer.Footer.Scene.FindById<SceneObject>("indicator");
            _reelsGame.GameLogic.MakeRequest.Entering += OnSpin;
        }

        public override void OnSlotStarted()
        {
            Run(null);
        }

        private void OnSpin()
        {
            if (!_isIndicatorVisible)
            {
                _isIndicatorVisible = _freeSpinsIndicator.Visible = true;
            }
        }

        public void Run(Awaiter<bool> awaiter)
        {
            if (_responseWrapper == null) return;
            var spinResult = _responseWrapper.SpinResult ?? _responseWrapper.GameResponse.lastSpinResult;
            // Outside free spins nothing moves, so the indicator stays wherever it was.
            if (spinResult.freeSpins == 0) return;

            // A gift spin while shifted left moves the indicator back right, and a regular free
            // spin while not shifted moves it left. The other two combinations already match and
            // need no move.
            if (spinResult.nextSpinWillBeGift && _isIndicatorMovedLeft)
            {
                CorrectFooterPosition(true);
                return;
            }

            if (!spinResult.nextSpinWillBeGift && !_isIndicatorMovedLeft)
            {
                CorrectFooterPosition(false);
                return;
            }
        }

        public override void Unsubscribe()
        {
            // The guard lets Unsubscribe run even if the game or its logic was never set.
            if (_reelsGame != null && _reelsGame.GameLogic != null)
            {
                _reelsGame.GameLogic.MakeRequest.Entering -= OnSpin;
            }
            base.Unsubscribe();
        }

        public override void Unload(LoadContext context)
        {
            _reelsGame = null;
            _responseWrapper = null;
            _reelConfig = null;
            _footer = null;
            _freeSpinsIndicator = null;
            base.Unload(context);
        }

        private void CorrectFooterPosition(bool toRight)
        {
            if (_footer == null && _isIpad) return;
            // The side is recorded before the move, so the next Run sees the new state.
            _isIndicatorMovedLeft = !toRight;

            var footerCor = _correctionCoefficient;

            if (!toRight)
            {
                // A negative divisor turns the same distance into a leftward offset, e.g. -100
                // instead of 100 for a width of 1170.
                footerCor *= -1;
            }
            _isIndicatorVisible = _freeSpinsIndicator.Visible = false;
            _footer.Footer.MoveIndicator(new Vector2D(_reelConfig.SlotSize.X / footerCor, 0));
        }
    }
}
