/*
 * Configures a slot game on CommonComponentsBuilder rather than the state-machine builder. It
 * defines three rows and two wild icons, adds no five-of-a-kind components and no wild activator,
 * and replaces the experience hook entirely without calling base.
 */
namespace Plugin.Common.Slot.Factory.Components
{
    using System.Collections.Generic;

    using Evtero;
   
    using Plugin.Common.Slot.Components;
    using Plugin.Common.Slot.Slot;
    using Plugin.Common.Slot.Slot.Slot82;
   
    using ReelsEngine;

    using Slots.Common;

    public class Slot82Builder : CommonComponentsBuilder
    {
        public override IGraphicsSlotParams GetSlotParameters()
        {
            return new DefaultGraphicsSlotParams
            {
                SlotRows = 3,
                WildIcons = new List<IconDescr>
                {
                    new IconDescr(2, 1),
                    new IconDescr(17, 1)
                }
            };
        }

        /// <summary>
        /// yield break yields an empty sequence, so this game has no five-of-a-kind spin
        /// components.
        /// </summary>
        protected override IEnumerable<FiveOAKFeatureComponent> BuildFiveOfAKindSpinComponents()
        {
            yield break;
        }

        protected override void BuildIPadComponent(SlotsGame game)
        {
            _components.Add(new IPadComponent(new Vector2D(-50f, 12f), new Vector2D(1.08f, 1.08f)));
        }

        protected override void BuildWildActivatorComponent()
        {
        }

        /// <summary>
        /// Base is not called, so only these two components are added by this hook.
        /// </summary>
        protected override void BuildExperienceAndEvenSendersComponents()
        {
            _components.Add(new Slot82NKindInRowComponent());
            _components.Add(new Slot82SingleStackedAnimComponent<Slot82StackedAnimationComponent>());
        }

        protected override void BuildStartSlotAnimationComponent()
        {
            _components.Add(new StartSlotAnimationComponent("sound", false));
        }
    }
}
