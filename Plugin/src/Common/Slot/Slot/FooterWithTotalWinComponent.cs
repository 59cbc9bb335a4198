/*
 * Footer component that creates a FooterWithTotalWinWithoutLines. It hands the same instance both
 * to the total-win animation component and to this component's _footer field, so both drive one
 * footer object.
 */
using Evtero.Scene;
using Plugin.Common.Slot.Footer;
using Plugin.VideoSlot;

namespace Plugin.Common.Slot.Slot
{
	class FooterWithTotalWinComponent : FooterWithoutLinesComponent {

        protected readonly TotalWinAnimationComponent _totalWinAnimationComponent;


        public FooterWithTotalWinComponent(TotalWinAnimationComponent totalWinAnimationComponent) {
            _totalWinAnimationComponent = totalWinAnimationComponent;
        }

        /// <summary>
        /// Auto-spin availability comes from the response wrapper and max-bet mode from the base
        /// component.
        /// </summary>
        protected override SpinStopFooter CreateFooter(LoadContext context, SceneObject standardFooterScene) {
            _totalWinAnimationComponent.Footer = new FooterWithTotalWinWithoutLines(standardFooterScene,
                context.ResponseWrapper.AutoSpinEnabled, IsMaxBetMode, context.EventAggregator);
            return _footer = _totalWinAnimationComponent.Footer;
        }
    }
}
