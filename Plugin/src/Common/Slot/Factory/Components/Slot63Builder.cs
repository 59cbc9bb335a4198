/*
 * Sets up a four-row expanding-wild slot. Icon 2 is listed as an expanded wild, and icons 12 to 16
 * are both wild and long. It adds an expanding scatter game with scatter id 1 and an
 * expanded-with-long action plan builder. The wild activator reads the parameters back from
 * GetSlotParameters and passes the columns, wild icons and expanded-wild ids to a component that
 * hides what lies under expanded wilds.
 */
using System.Collections.Generic;
using MinigameEngine;
using Evtero;
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.Scatter;
using Plugin.Common.Slot.Slot;
using ReelsEngine;
using ReelsEngine.BaseGame;
using Slots.Common;

namespace Plugin.Common.Slot.Factory.Components
{
    public class Slot63Builder : CommonComponentsBuilder
    {
        public override IGraphicsSlotParams GetSlotParameters()
        {
            // ExpandedWilds lists only 2, which is also the only wild with a second argument of 1.
            // Ids 3 to 7 are long but not wild.
            return new LongIconsSlotParams()
            {
                SlotType = SlotType.ExpandingWild,
                SlotRows = 4,
                OffSet = 4,
                WildEnumerator = new FullReelWildEnumerator(4),
                ExpandedWilds = new List<int>{2},
                WildIcons = new List<IconDescr>
                {
                    new IconDescr(2, 1), new IconDescr(12, 2), new IconDescr(13, 2), new IconDescr(14, 2), new IconDescr(15, 2), new IconDescr(16, 2)
                },
                LongIcons = new List<IconDescr>
                {
                    new IconDescr(3, 2), new IconDescr(4, 2), new IconDescr(5, 2), new IconDescr(6, 2), new IconDescr(7, 2),
                    new IconDescr(12, 2), new IconDescr(13, 2), new IconDescr(14, 2), new IconDescr(15, 2), new IconDescr(16, 2)
                }
            };
        }

        protected override IEnumerable<FiveOAKFeatureComponent> BuildFiveOfAKindSpinComponents()
        {
            yield return new FiveOAKRegularSpinComponent();
        }

        protected override void BuildActionPlanBuilderComponent()
        {
            _components.Add(new BaseActionPlanBuilderComponent<ExpandedWithLongActionPlanBuilder>());
        }

        protected override void BuildScatterGameComponent()
        {
            // Uses scatter id 1 with the type converted to int, and "start_button" as the
            // stop-button block image.
            var scatter = new ScatterType(isConvertTypeInt: true, scatterId: 1, stopButtonBlockImg: "start_button");
            // Passes 0.9 as the horizontal position, where Slot65 and Slot66 use 0.7.
            _components.Add(new AdvancedScatterGameComponent(scatter, isExpandingScatter: true, horizontalPosition: 0.9f));
        }

        protected override void BuildIPadComponent(SlotsGame game)
        {
            _components.Add(new IPadComponent(new Vector2D(-56, 0), new Vector2D(1.1f, 1.1f)));
        }

        protected override void BuildStartSlotAnimationComponent()
        {
            _components.Add(new StartSlotAnimationComponent("sound", false));
        }

        protected override void BuildWildActivatorComponent()
        {
            // This class's GetSlotParameters returns LongIconsSlotParams, so the cast succeeds.
            // The null check only skips the add if a subclass overrides that method to return
            // another type.
            var paramas = GetSlotParameters() as LongIconsSlotParams;
            if (paramas != null)
            {
                _components.Add(new HideUnderExpandedActivatorComponent(
                paramas.SlotColumns, 
                paramas.WildIcons, 
                paramas.ExpandedWilds));
            }
        }
    }
}
