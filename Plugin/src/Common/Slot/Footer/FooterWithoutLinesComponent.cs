/*
 * Footer component that creates a FooterWithouLines, passing the auto-spin flag from the response
 * wrapper and the max-bet mode, and keeps a reference to it.
 */
using Evtero;
using Evtero.Scene;
using Plugin.Common.Slot.Slot;

namespace Plugin.Common.Slot.Footer
{
    public class FooterWithoutLinesComponent : FooterComponent
    {
        FooterWithouLines _footerWithouLines;

        protected override SpinStopFooter CreateFooter(Plugin.Common.Slot.Slot.LoadContext context, SceneObject standardFooterScene)
        {
            _footerWithouLines = new FooterWithouLines(standardFooterScene, context.ResponseWrapper.AutoSpinEnabled, IsMaxBetMode, context.EventAggregator);
            return _footerWithouLines;
        }
    }
}
