/*
 * Sets up a default-layout slot with two wild icons, each with a second argument of 1. It adds an
 * N-kind-in-row component after the base experience components and leaves out both the wild
 * activator and the five-of-a-kind features.
 */
using System.Collections.Generic;
using MinigameEngine;
using Plugin.Common.Slot.Slot;
using Plugin.Common.Slot.Slot.Slot57;
using ReelsEngine;
using Slots.Common;

namespace Plugin.Common.Slot.Factory.Components
{
    class Slot59Builder : CommonGameStateMachineBuilder
    {
        public override IGraphicsSlotParams GetSlotParameters()
        {
            return new DefaultGraphicsSlotParams()
            {
                WildIcons = new List<IconDescr>
                {
                    new IconDescr(2, 1), new IconDescr(12, 1)
                }
            };
        }
        /// <summary>
        /// Left empty, so this slot gets no wild activator component.
        /// </summary>
        protected override void BuildWildActivatorComponent()
        {
        }

        protected override void BuildExperienceAndEvenSendersComponents()
        {
            base.BuildExperienceAndEvenSendersComponents();
            _components.Add(new NKindInRowComponent());
        }

        public override IEnumerable<FiveOAKFeatureComponent> BuildFeaturesComponent()
        {
            // Returns a new empty list, so no five-of-a-kind feature components are built.
            return new List<FiveOAKFeatureComponent>();
        }
    }
}
