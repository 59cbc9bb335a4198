/*
 * Configures a slot game on CommonComponentsBuilder with a regular four-row layout, a generic
 * action-plan builder, a sticky wild component for icon 17, an iPad layout and one five-of-a-kind
 * regular spin component. The experience hook replaces the base version without calling it. It
 * adds a butterfly animation, a horse animation tied to the footer, and a draw-order rule built
 * from the prioritized icon list in Slot88Constants.
 */
namespace Plugin.Common.Slot.Factory.Components
{
    using System.Collections.Generic;
    using Evtero;
    using Plugin.Common.Slot.Components;
    using Plugin.Common.Slot.EnvironmentComponents;
    using Plugin.Common.Slot.Slot;
    using Plugin.Common.Slot.Slot.Slot88;
    using Plugin.VideoSlot;
    using ReelsEngine;
    using Slots.Common;
    using Slots.Common.Plugin.Model;
    using VideoSlot;

    internal class Slot88Builder : CommonComponentsBuilder
    {
        public override IGraphicsSlotParams GetSlotParameters()
        {
            // Only the type and row count are set; every other parameter keeps its default.
            return new Slot88GraphicsSlotParams()
            {
                SlotType = SlotType.Regular,
                SlotRows = 4
            };
        }

        protected override void BuildStartSlotAnimationComponent()
        {
            _components.Add(new StartSlotAnimationComponent("sound", false));
        }

        protected override void BuildActionPlanBuilderComponent()
        {
            _components.Add(new BaseActionPlanBuilderComponent<Slot88ActionPlanBuilder>());
        }

        protected override void BuildWildActivatorComponent()
        {
            // Unlike sibling builders, this wild activator hook does add a component, for icon id
            // 17.
            _components.Add(new Slot88StickyWildComponent(17));
        }

        protected override void BuildIPadComponent(SlotsGame game)
        {
            _components.Add(new IPadComponent(position: new Vector2D(-43f, 12f), scale: new Vector2D(1.07f, 1.07f)));
        }

        protected override IEnumerable<FiveOAKFeatureComponent> BuildFiveOfAKindSpinComponents()
        {
            yield return new FiveOAKRegularSpinComponent();
        }

        /// <summary>
        /// Base is not called, so only these three components are added by this hook.
        /// </summary>
        protected override void BuildExperienceAndEvenSendersComponents()
        {
            _components.Add(new Slot88ButterflyAnimComponent());
            _components.Add(new Slot88HorseAnimComponent(FooterComponent));
            _components.Add(new DefaultIconsDrawOrderComponent(Slot88Constants.PRIORITIZED_DRAW_ORDER_ICONS,null));
        }
    }
}
