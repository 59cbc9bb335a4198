/*
 * Configures a four-row expanding-wild slot by overriding hooks of CommonGameStateMachineBuilder,
 * each of which appends components to the inherited _components list. GetSlotParameters supplies
 * the reel layout. BuildWildActivatorComponent reads that layout back to pass the column count and
 * wild icons to the wild activator. The experience hook keeps the base components and appends one
 * more after them.
 */
using System.Collections.Generic;
using MinigameEngine;
using Evtero;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.Slot.Slot57;
using Plugin.Common.Slot.Slot.Slot58;
using ReelsEngine;
using Slots.Common;

namespace Plugin.Common.Slot.Factory.Components
{
    public class Slot58Builder : CommonGameStateMachineBuilder
    {
        public override IGraphicsSlotParams GetSlotParameters()
        {
            // Every long and wild entry has 4 as its second argument, the same as SlotRows. Ids 13
            // to 17 appear in both lists, so those wilds are also long, while ids 3 to 6 are long
            // but not wild.
            return new LongIconsSlotParams()
            {
                SlotType = SlotType.ExpandingWild,
                SlotRows = 4,
                OffSet = 4,
                WildEnumerator = new BaseWildEnumerator(4),
                LongIcons = new List<IconDescr>
                {
                    new IconDescr(3, 4), new IconDescr(4, 4), new IconDescr(5, 4), new IconDescr(6, 4),
                    new IconDescr(13, 4), new IconDescr(14, 4), new IconDescr(15, 4), new IconDescr(16, 4), new IconDescr(17, 4)
                },
                WildIcons = new List<IconDescr>
                {
                    new IconDescr(13, 4), new IconDescr(14, 4), new IconDescr(15, 4), new IconDescr(16, 4), new IconDescr(17, 4)
                }
            };
        }

        protected override void BuildActionPlanBuilderComponent()
        {
            _components.Add(
                new BaseActionPlanBuilderComponent<PhoenixActionPlanBuilder>());
        }

        protected override void BuildLineCountComponent()
        {
            _components.Add(new LineCountComponent(hideIfAllLinesActive: true));
        }

        protected override void BuildWildActivatorComponent()
        {
            // The substitute wild component is added before the activator, so it comes first in
            // _components.
            _components.Add(new GameStateMachineSubstituteWildComponent());
            // GetSlotParameters builds a new params object on each call, so this reads two
            // separate instances with equal values. SlotColumns is not set above, so it holds
            // whatever LongIconsSlotParams has by default.
            _components.Add(
                new PhoenixWildActivatorComponent(GetSlotParameters().SlotColumns, GetSlotParameters().WildIcons));
        }

        protected override IEnumerable<FiveOAKFeatureComponent> BuildFiveOfAKindSpinComponents()
        {
            yield return new FiveOAKRegularSpinComponent();
        }

        protected override void BuildStartSlotAnimationComponent()
        {
            _components.Add(new Slot.StartSlotAnimationComponent("sound", false));
        }

        protected override void BuildExperienceAndEvenSendersComponents()
        {
            // The base components are added first, so HideLongStaticsComponent ends up after them
            // in _components.
            base.BuildExperienceAndEvenSendersComponents();
            _components.Add(new HideLongStaticsComponent());
        }
    }
}
