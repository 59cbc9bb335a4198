/*
 * Configures a three-row expanding-wild slot with a simple wild activator, an action plan builder
 * specialised by type argument, and a base scatter game; everything else comes from
 * CommonComponentsBuilder.
 */
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.Scatter;
using ReelsEngine;
using ReelsEngine.BaseGame;
using Slots.Common;

namespace Plugin.Common.Slot.Factory.Components
{
    public class Slot50Builder : CommonComponentsBuilder
    {
        #region Overrides of CommonComponentsBuilder

        public override IGraphicsSlotParams GetSlotParameters()
        {
            // BaseWildEnumerator gets 3, the same as SlotRows.
            return new DefaultGraphicsSlotParams
            {
                SlotRows = 3,
                SlotType = SlotType.ExpandingWild,
                WildEnumerator = new BaseWildEnumerator(3)
            };
        }

        protected override void BuildWildActivatorComponent()
        {
            _components.Add(new SimpleWildActivatorComponent(5));
        }

        protected override void BuildActionPlanBuilderComponent()
        {
            // The concrete plan builder is chosen by the type argument, so no instance is passed
            // in.
            _components.Add(new BaseActionPlanBuilderComponent<Slot50ExpandingWildActionPlanBuilder>());
        }

        protected override void BuildScatterGameComponent()
        {
            _components.Add(new BaseScatterGameComponent(new ScatterType(false, 5)));
        }
        #endregion
    }
}
