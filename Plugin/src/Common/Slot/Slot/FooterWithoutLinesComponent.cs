/*
 * Makes the footer-with-state-machine component build a FooterWithoutLines, passing the auto-spin
 * flag from the response wrapper and the base's max-bet mode.
 */
using Evtero.Scene;
using Plugin.Common.Slot.Footer;
using Plugin.VideoSlot;

namespace Plugin.Common.Slot.Slot {
    class FooterWithoutLinesComponent : FooterWithGameStateMachine {
        protected override SpinStopFooter CreateFooter(LoadContext context, SceneObject standardFooterScene) {
            return new FooterWithoutLines(standardFooterScene, context.ResponseWrapper.AutoSpinEnabled, IsMaxBetMode, context.EventAggregator);
        }
    }
}
