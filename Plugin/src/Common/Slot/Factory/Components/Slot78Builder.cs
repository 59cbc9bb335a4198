/*
 * Sets up a four-row expanding-wild slot that uses the generic ExpandingWildActionPlanBuilder and
 * CommonWildActivatorComponent. Its footer shows a multiplier, and after the base experience
 * components it adds a draw-order component given the list {5}.
 */
using System.Collections.Generic;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.Factory;
using Plugin.Common.Slot.Slot;
using ReelsEngine;
using Plugin.Common.Slot.Footer;

namespace Plugin.Common.Slot.Factory.Components
{
    class Slot78Builder : CommonGameStateMachineBuilder
    {
        protected override FooterComponent BuildFooterComponent()
        {
            return new Slot78FooterWithMultiplierComponent { IsMaxBetMode = true };
        }
        public override IGraphicsSlotParams GetSlotParameters()
        {
            // Only rows, slot type and wild enumerator are set; WildIcons and everything else come
            // from DefaultGraphicsSlotParams itself.
            return new DefaultGraphicsSlotParams
                            {
                                SlotRows = 4,
                                SlotType = SlotType.ExpandingWild,
                                WildEnumerator = new FullReelWildEnumerator(4)
                            };
        }

        protected override void BuildWildActivatorComponent()
        {
            // GetSlotParameters builds a new object here, so the wild icons passed are whatever
            // DefaultGraphicsSlotParams holds, since the initializer above leaves them unset.
            _components.Add(new CommonWildActivatorComponent(5, GetSlotParameters().WildIcons));
        }

        protected override void BuildStartSlotAnimationComponent()
        {
            _components.Add(new StartSlotAnimationComponent("sound", false));
        }

        protected override void BuildActionPlanBuilderComponent()
        {
            // The generic builder is given ExpandingWildActionPlanBuilder, matching
            // SlotType.ExpandingWild in the parameters.
            _components.Add(new BaseActionPlanBuilderComponent<ExpandingWildActionPlanBuilder>());
        }
        protected override void BuildExperienceAndEvenSendersComponents()
        {
            base.BuildExperienceAndEvenSendersComponents();
            // Runs after the base components, so the draw-order component comes after them in
            // _components.
            _components.Add(new DefaultIconsDrawOrderComponent(new List<int> {5}));
        }
    }
}
