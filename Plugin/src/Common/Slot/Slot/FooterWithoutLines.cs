/*
 * Spin/stop footer for games without adjustable lines: it overrides the line-button step to hide
 * the line plus and minus buttons.
 */
using Evtero;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;
using Plugin.Common.Slot.Footer;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace Plugin.Common.Slot.Slot {
    class FooterWithoutLines : SpinStopFooter {
        public FooterWithoutLines(SceneObject footerSceneObject, bool autoSpinEnabled, bool maxBetEnabled,
            Slots.Common.IEventAggregator eventAggregator)
            : base(footerSceneObject, autoSpinEnabled, maxBetEnabled, eventAggregator) {
        }

        /// <summary>
        /// Each button is looked up by id and hidden only if found, so a footer scene lacking
        /// either button still works.
        /// </summary>
        protected override void ProcessLinesButtons() {
            Button linePlusButton = Scene.FindById<Button>(LINE_PLUS_BUTTON_PATTERN);
            Button lineMinusButton = Scene.FindById<Button>(LINE_MINUS_BUTTON_PATTERN);

            if (linePlusButton != null) {
                Utils.SetVisibility(linePlusButton, false);
            }

            if (lineMinusButton != null) {
                Utils.SetVisibility(lineMinusButton, false);
            }
        }
    }
}
