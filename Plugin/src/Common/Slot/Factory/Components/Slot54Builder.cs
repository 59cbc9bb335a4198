/*
 * Configures a four-row expanding-wild slot with long icons and, unlike the other builders here
 * that set it, a footer with IsMaxBetMode false. It adds an advanced bonus start, an advanced
 * scatter game, a start animation, a regular five-of-a-kind spin and an iPad offset and scale. The
 * icon model hook adds a default icon model plus a resource component handed that same instance,
 * and the experience hook, without calling the base, adds a progressive component, a long-statics
 * hiding component and an icon draw order.
 */
using System.Collections.Generic;
using Evtero;
using Evtero.Actions;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.Footer;
using Plugin.Common.Slot.Scatter;
using Plugin.Common.Slot.Slot;
using Plugin.Common.Slot.Slot.Slot54;
using ReelsEngine;
using Slots.Common;

namespace Plugin.Common.Slot.Factory.Components
{
    public class Slot54Builder : CommonComponentsBuilder
    {
        protected override FooterComponent BuildFooterComponent()
        {
            return new FooterComponent { IsMaxBetMode = false };
        }

        public override IGraphicsSlotParams GetSlotParameters()
        {
            // All four wild icons (12 to 15) are also long icons with second value 2, matching
            // BaseWildEnumerator(2); icons 4 to 7 are long only.
            return new LongIconsSlotParams
            {
                SlotType = SlotType.ExpandingWild,
                SlotRows = 4,
                OffSet = 4,
                WildEnumerator = new BaseWildEnumerator(2),
                WildIcons = new List<IconDescr>
                                           {
                                               new IconDescr(12, 2),
                                               new IconDescr(13, 2),
                                               new IconDescr(14, 2),
                                               new IconDescr(15, 2)
                                           },
                LongIcons = new List<IconDescr>
                                           {
                                               new IconDescr(4, 2),
                                               new IconDescr(5, 2),
                                               new IconDescr(6, 2),
                                               new IconDescr(7, 2),
                                               new IconDescr(12, 2),
                                               new IconDescr(13, 2),
                                               new IconDescr(14, 2),
                                               new IconDescr(15, 2)
                                           }
            };
        }

        protected override IEnumerable<FiveOAKFeatureComponent> BuildFiveOfAKindSpinComponents()
        {
            yield return new FiveOAKRegularSpinComponent();
        }

        public override void BuildIconModelComponent()
        {
            // The same instance is added and passed to ResourceSlotComponent, so both entries in
            // _components refer to one icon model.
            var componentToReplace = new DefaultIconModelComponent();
            _components.Add(componentToReplace);
            _components.Add(new ResourceSlotComponent(componentToReplace));
        }

        protected override void BuildBonusGameComponent()
        {
            _components.Add(new AdvancedStartBonusComponent());
        }

        protected override void BuildStartSlotAnimationComponent()
        {
            // Slot49Builder passes "anim" and true here; this game passes "sound" and false.
            _components.Add(new StartSlotAnimationComponent("sound", false));
        }

        protected override void BuildScatterGameComponent()
        {
            // Same arguments as the Slot52Builder scatter game.
            _components.Add(new AdvancedScatterGameComponent(new ScatterType(true, 1), false, 0.35f));
        }

        protected override void BuildIPadComponent(SlotsGame game)
        {
            _components.Add(new IPadComponent(new Vector2D(-50,12), new Vector2D(1.08f, 1.08f)));
        }

        protected override void BuildExperienceAndEvenSendersComponents()
        {
            // No base call, so only these three components come from this hook.
            _components.Add(new Slot54ProgressiveComponent(new Slot54ProgressiveNameConvention(), "slot/advance.object", 3, 4));            
            _components.Add(new HideLongStaticsComponent());
            _components.Add(new DefaultIconsDrawOrderComponent(new List<int>{0}));
        }

    }
}
