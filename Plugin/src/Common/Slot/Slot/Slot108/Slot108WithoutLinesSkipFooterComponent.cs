/*
 * Builds the spin-stop footer as a total-win footer without lines. That one instance is stored
 * both on the shared total-win animation component and in the base footer field.
 */
using ReelsEngine.BaseGame;
using MGFooter = Plugin.Common.Slot.Footer;

namespace Plugin.Common.Slot.Slot.Slot108
{
    internal class Slot108WithoutLinesSkipFooterComponent : FooterWithoutLinesComponent
    {
        private readonly TotalWinAnimationComponent _totalWinAnimationComponent;
        public Slot108WithoutLinesSkipFooterComponent(TotalWinAnimationComponent totalWinAnimationComponent)
        {
            _totalWinAnimationComponent = totalWinAnimationComponent;
        }
        protected override MGFooter.SpinStopFooter CreateFooter(LoadContext context, Evtero.Scene.SceneObject standardFooterScene)
        {
            // Replaces any footer the component held from an earlier call.
            _totalWinAnimationComponent.Footer = new MGFooter.FooterWithTotalWinWithoutLines(standardFooterScene, true, true, context.EventAggregator);
           return _footer =  _totalWinAnimationComponent.Footer;
      
        }
    }
}
