/*
 * Configures a four-row expanding-wild slot with a multiplier footer, a simple wild activator and
 * a custom iPad offset. The iPad hook records in _isIpad that it ran, and the experience hook
 * passes that flag to the indicator correction component, so the flag is only true there if the
 * iPad hook was called earlier.
 */
using Evtero;
using Evtero.Actions;
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.Footer;
using Plugin.Common.Slot.Slot.Slot38;
using ReelsEngine;
using Slots.Common;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Slot.Factory.Components
{
    public class Slot38Builder : CommonComponentsBuilder
    {
        /// <summary>
        /// False until BuildIPadComponent runs; nothing here resets it.
        /// </summary>
        private bool _isIpad;

        protected override FooterComponent BuildFooterComponent()
        {
            return new FooterWithMultiplierComponent { IsMaxBetMode = true };
        }

        protected override void BuildIPadComponent(SlotsGame game)
        {
            _isIpad = true;
            _components.Add(new IPadComponent(new Vector2D(0f, 14f)));
        }


        public override IGraphicsSlotParams GetSlotParameters()
        {
            return new DefaultGraphicsSlotParams
                       {
                           SlotRows = 4,
                           WildEnumerator = new BaseWildEnumerator(4),
                           SlotType = SlotType.ExpandingWild
                       };
        }

        protected override void BuildWildActivatorComponent()
        {
            _components.Add(new SimpleWildActivatorComponent(5));
        }

        protected override void BuildExperienceAndEvenSendersComponents()
        {
            // No base call, so the correction component is the only one this hook adds.
            _components.Add(new Slot38IndicatorCorrectionComponent(FooterComponent, _isIpad));
        }
    }
}
