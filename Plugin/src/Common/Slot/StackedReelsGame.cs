/*
 * Reels game that prepends a delay to the idle, free-spin and auto-spin transition animations when
 * the current response has super stacks. Each override lets the base create its action first and
 * then wraps it, so the delay runs before the original animation.
 */
using Evtero.Actions;
using Evtero.States;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;

namespace Plugin.Common.Slot {
    public class StackedReelsGame : ReelsEngine.BaseGame.BaseReelsGame {
        private readonly int _winAnimDelay;

        public StackedReelsGame(IGameConfig gameConfig, int winAnimDelay) : base(gameConfig) {
            _winAnimDelay = winAnimDelay;
        }

        protected override void CreateRegularSpinAnimation() {
            base.CreateRegularSpinAnimation();
            GameLogic.Idle.EnterAction = GetActionWithDelay(GameLogic.Idle.EnterAction);
        }

        protected override void CreateFreeSpinAnimation() {
            base.CreateFreeSpinAnimation();
            GameLogic.NextProcessToFreeSpin.Animation = GetActionWithDelay(GameLogic.NextProcessToFreeSpin.Animation);
            GameLogic.NextProcessToStartFreeSpin.Animation = GetActionWithDelay(GameLogic.NextProcessToStartFreeSpin.Animation);
        }

        protected override void CreateAutoSpinAnimation() {
            base.CreateAutoSpinAnimation();
            GameLogic.RegularSpinsToAutoSpins.Animation = GetActionWithDelay(GameLogic.RegularSpinsToAutoSpins.Animation);
        }

        private AbstractIntervalAction GetActionWithDelay(AbstractIntervalAction action) {
            // The duration is read when the sequence runs, not when it is built, so each spin uses
            // its own response. It is _winAnimDelay when SuperStacks is present and zero
            // otherwise.
            var delayAction = new LazyAction(() => {
                return new EmptyAction {
                    Duration = currentResponse.SuperStacks != null ? _winAnimDelay : 0
                };
            });
            return new SequenceAction(delayAction, action);
        }

        protected override void Dispose(bool disposing) {
            base.Dispose(disposing);
            if (GameLogic != null && GameLogic.Idle != null) {
                // Drops the wrapped idle action, which holds the delay closure over this game.
                GameLogic.Idle.EnterAction = null;
            }

        }
    }
}
