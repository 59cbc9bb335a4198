/*
 * Builds the multiplier/coins footer with max-bet mode switched on. The auto-spin flag comes from
 * the load context's response wrapper.
 */
using Evtero.Scene;
using Plugin.Common.Slot.Footer;
using Plugin.Common.Slot.Slot.Slot96;

namespace Plugin.Common.Slot.Slot.Slot96
{
    internal class MultiplierCoinsFooterComponent : FooterWithoutLinesComponent
    {
        public MultiplierCoinsFooterComponent()
        {
            // Set in the constructor, so it is already true when CreateFooter passes IsMaxBetMode
            // as the footer's maxBetEnabled.
            IsMaxBetMode = true;
        }

        protected override SpinStopFooter CreateFooter(LoadContext context, SceneObject standardFooterScene)
        {
            return new MultiplierCoinsFooter(standardFooterScene, context.ResponseWrapper.AutoSpinEnabled, IsMaxBetMode, context.EventAggregator);
        }
    }
}
