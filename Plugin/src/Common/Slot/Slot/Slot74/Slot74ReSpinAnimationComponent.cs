/*
 * Shows a re-spin indicator on the scene object with id "wild" and switches the footer's
 * pays-both-ways display. Load must run before Initialize, because Initialize finds the indicator
 * through the game scene that Load stores. Initialize then subscribes to the request-entering and
 * stopping-exited game states, and Unsubscribe removes those handlers; Unload only drops
 * references. A flag mirrors the indicator's current state, so the stopping handler posts an event
 * only when that state has to change.
 */
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.SceneV2;
using Evtero.States;
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.Footer;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.Lines;
using Evtero.Scene;
using Evtero.Actions;

namespace Plugin.Common.Slot.Slot.Slot74
{
    /// <summary>
    /// Plays the re-spin indicator and controls the footer's pays-both-ways display.
    /// </summary>
    public class Slot74ReSpinAnimationComponent : EnvironmentComponent
    {
        private SceneObject _slotReSpinAnimation;
        private GraphicsSlotGame<BaseReelsGame> _gameScene;
        private ResponseWrapper _responseWrapper;
        private BaseReelsGame _reelsGame;
        /// <summary>
        /// True after "wild" is posted and false after "empty"; it starts false, so a first stop
        /// without a re-spin posts nothing.
        /// </summary>
        private bool _isReSpinMode = false;
        private FooterComponent _footer;

        public Slot74ReSpinAnimationComponent(FooterComponent footer)
        {
            _footer = footer;
        }

        public override void ProcessEnvironment(MachineEnvironment environment)
        {

        }

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _reelsGame = context.ReelsGame;
            _responseWrapper = context.ResponseWrapper;
            _gameScene = context.GameScene as GraphicsSlotGame<BaseReelsGame>;
        }

        public override void Initialize()
        {
            base.Initialize();
            // The lookup may find nothing; OnSlotStarted only posts to the indicator when it was
            // found.
            _slotReSpinAnimation = _gameScene.FindById<SceneObject>("wild");
            if (_reelsGame != null && _reelsGame.GameLogic != null)
            {
                _reelsGame.GameLogic.MakeRequest.Entering += OnSpin;
                _reelsGame.GameLogic.Stopping.Exited += StoppingSpin;
            }
        }

        public override void Unsubscribe()
        {
            if (_reelsGame != null && _reelsGame.GameLogic != null)
            {
                _reelsGame.GameLogic.MakeRequest.Entering -= OnSpin;
                _reelsGame.GameLogic.Stopping.Exited -= StoppingSpin;
            }
            base.Unsubscribe();
        }

        public override void Unload(LoadContext context)
        {
            _reelsGame = null;
            _responseWrapper = null;
            _gameScene = null;
            _slotReSpinAnimation = null;
            _footer = null;
            base.Unload(context);
        }

        private void OnSpin()
        {
            // Each spin turns pays-both-ways off; only OnSlotStarted turns it back on, and only
            // when there is no re-spin.
            _footer.Footer.SetPaysBothWaysEnable(false, true);
        }

        public override void OnSlotStarted()
        {
            // A game restored in the middle of a re-spin shows the indicator straight away and
            // skips enabling pays-both-ways.
            if ((_responseWrapper.SpinResult ?? _responseWrapper.GameResponse.lastSpinResult).reSpinCount > 0
                && _slotReSpinAnimation != null)
            {
                _slotReSpinAnimation.PostStateMachineEventAsync("wild");
                _isReSpinMode = true;
                return;
            }

            if (_footer != null)
            {
                _footer.Footer.SetPaysBothWaysEnable(true, false);
            }
        }

        /// <summary>
        /// Changes the indicator only when the re-spin count crosses zero, so repeated re-spins do
        /// not restart the animation.
        /// </summary>
        private void StoppingSpin()
        {
            // For re-spin counts of 2, 1 and 0 on three stops, "wild" is posted after the first
            // stop, nothing after the second, and "empty" after the third.
            if (_responseWrapper.SpinResult.reSpinCount == 0 && _isReSpinMode)
            {
                _slotReSpinAnimation.PostStateMachineEventAsync("empty");
                _isReSpinMode = false;
            }

            if (_responseWrapper.SpinResult.reSpinCount > 0 && !_isReSpinMode)
            {
                _slotReSpinAnimation.PostStateMachineEventAsync("wild");
                _isReSpinMode = true;
            }
        }
    }
}
