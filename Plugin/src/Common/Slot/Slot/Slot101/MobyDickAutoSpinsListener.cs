/*
 * Switches the lazily built animations on the game state machine's transitions between an
 * auto-spin set and a regular-spin set. While auto-spinning, the start and win-line plans use the
 * free-spin sound model, and the win lines also use the free-spin config. _gameStateMachine,
 * _actionPlanBuilder and _reelsGame come from the base listener. The stop animation of the
 * regular-spin transition is saved the first time CreateAutoSpinAnimation runs, and
 * CreateRegularSpinAnimation puts it back.
 */
using Plugin.Common.Slot.Footer;
using Plugin.Common.Slot.Slot.Slot57;
using Evtero.Actions;
using ReelsEngine.BaseGame.GameStateMachine.Transitions;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace Plugin.Common.Slot.Slot.Slot101
{
    #region usings

    #endregion

    internal class MobyDickAutoSpinsListener : AutoSpinGameLogicComponentListener
    {
        /// <summary>
        /// Holds the animation that MakeRequestToStopRegularSpin carried when first seen here, so
        /// regular mode can reinstall it.
        /// </summary>
        private AbstractIntervalAction _baseRegularStopAnimation;

        public MobyDickAutoSpinsListener(FooterComponent footerComponent) : base(footerComponent)
        {
        }

        protected override void CreateAutoSpinAnimation()
        {
            // The null check keeps the first captured value, so later calls do not replace it with
            // whatever the transition holds by then.
            if (_baseRegularStopAnimation == null)
            {
                _baseRegularStopAnimation = _gameStateMachine.MakeRequestToStopRegularSpin.Animation;
            }
            // The start-spin plan keeps the regular spin config but swaps in the free-spin sound
            // model.
            _gameStateMachine.IdleToMakeRequest.SetLazyAnimation(
                () => _actionPlanBuilder.BuildStartSpinPlan(_reelsGame.GameConfig.RegularSpinConfig,
                                                            _reelsGame.GameEnvironment.FreeSpinSoundModel,
                                                            _reelsGame.GameConfig.AnticipationConfig));

            // Auto-spin win lines are built from the response's win lines and view reels with the
            // free-spin config and sound model.
            _gameStateMachine.RegularSpinToIdle.SetLazyAnimation(
                (SpinResponse r) =>
                _actionPlanBuilder.BuildAutoSpinsLineAnimation(r.WinLines, r.ViewReels,
                                                               _reelsGame.GameConfig.FreeSpinConfig,
                                                               _reelsGame.GameEnvironment.FreeSpinSoundModel));
        }

        protected override void CreateRegularSpinAnimation()
        {
            _gameStateMachine.IdleToMakeRequest.SetLazyAnimation(
                () => _actionPlanBuilder.BuildStartSpinPlan(_reelsGame.GameConfig.RegularSpinConfig,
                                                            _reelsGame.GameEnvironment.RegularSpinSoundModel,
                                                            _reelsGame.GameConfig.AnticipationConfig));

            // Reinstalls the saved stop animation, ignoring the response r.
            _gameStateMachine.MakeRequestToStopRegularSpin.SetLazyAnimation(
                r => _baseRegularStopAnimation);

            _gameStateMachine.RegularSpinToIdle.SetLazyAnimation(
                (SpinResponse r) =>
                _actionPlanBuilder.BuildRegularLineAnimation(r.WinLines, r.ViewReels,
                                                             _reelsGame.GameConfig.RegularSpinConfig,
                                                             _reelsGame.GameEnvironment.RegularSpinSoundModel));
        }
    }
}
