/*
 * Sets up a four-row expanding-wild slot by overriding three steps of
 * CommonGameStateMachineBuilder; every other build step keeps the base builder's components.
 * GetSlotParameters describes the grid. Icons 2, 13 and 14 are two-cell wilds that are also long
 * icons, and 15 and 16 are one-cell wilds. The wild enumerator gets 2, icons 13 and 14, and a
 * lambda for the footer. BuildWildActivatorComponent reads the wild list back through
 * GetSlotParameters, so editing that list changes both the graphics params and the activator.
 */
using System.Collections.Generic;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.Factory;
using Plugin.Common.Slot.Slot.Slot76;
using ReelsEngine;
using Plugin.Common.Slot.Footer;

namespace Plugin.Common.Slot.Factory.Components
{
    class Slot76Builder : CommonGameStateMachineBuilder
    {
        private IGraphicsSlotParams _slotParams;
        /// <summary>
        /// Returns a new object on each call, with its own enumerator. The enumerator gets a lambda
        /// instead of the footer, so FooterComponent is only read when the lambda runs, not while
        /// the params are built.
        /// </summary>
        public override IGraphicsSlotParams GetSlotParameters()
        {
            // Icons 3 and 4 are long but not wild, and 15 and 16 are wild but not long. Icons 2,
            // 13 and 14 sit in both lists with length 2, so a length change for them belongs in
            // both lists.
            return new LongIconsSlotParams
                            {
                                SlotType = SlotType.ExpandingWild,
                                WildEnumerator = new Slot76WildEnumerator(2,
                                                                          new List<int>
                                                                              {
                                                                                  13,
                                                                                  14
                                                                              },
                                                                            () => FooterComponent),
                                SlotRows = 4,
                                OffSet = 4,
                                LongIcons = new List<IconDescr>
                                            {
                                                new IconDescr(2, 2),
                                                new IconDescr(3, 2),
                                                new IconDescr(4, 2),
                                                new IconDescr(13, 2),
                                                new IconDescr(14, 2),
                                            },
                                WildIcons = new List<IconDescr>
                                            {
                                                new IconDescr(2, 2),
                                                new IconDescr(13, 2),
                                                new IconDescr(14, 2),
                                                new IconDescr(15, 1),
                                                new IconDescr(16, 1),
                                            }
                            };
        }

        protected override void BuildActionPlanBuilderComponent()
        {
            // Uses the generic base action plan component, with Slot76ActionPlanBuilder as the
            // type argument, instead of a game-specific component class.
            _components.Add(new BaseActionPlanBuilderComponent<Slot76ActionPlanBuilder>());
        }

        protected override void BuildWildActivatorComponent()
        {
            // Calls GetSlotParameters again, which builds a second enumerator. Only WildIcons is
            // used. The last argument is null.
            _components.Add(new Slot76WildActivatorComponent(5, GetSlotParameters().WildIcons, 3, null));
        }
    }
}
