/*
 * Configures a four-row respin slot with a sticky wild. It uses a respin footer, a respin action
 * plan builder, a static-lines bet manager and its own anticipators. The using alias maps
 * StartSlotAnimationComponent to ReSpinStartSlotAnimationComponent, so the start animation built
 * here is the respin variant. The experience hook replaces the base one entirely with a single
 * respin animation component.
 */
using System.Collections.Generic;
using MinigameEngine;
using Evtero;
using Plugin.Common.Slot.Footer;
using Plugin.Common.Slot.Slot;
using Plugin.Common.Slot.Slot.Slot62;
using Plugin.VideoSlot;
using ReelsEngine;
using Slots.Common;
using Slots.Common.Plugin.Model;
using StartSlotAnimationComponent = Plugin.Common.Slot.Slot.ReSpinStartSlotAnimationComponent;

namespace Plugin.Common.Slot.Factory.Components
{
    public class Slot62Builder : CommonComponentsBuilder
    {
        protected override FooterComponent BuildFooterComponent()
        {
            return new FooterComponentWithReSpin() {IsMaxBetMode = true};
        }

        public override IGraphicsSlotParams GetSlotParameters()
        {
            // Icon 1 is the only wild and the only long icon. SlotType is not set here.
            return new LongIconsSlotParams()
            {
                SlotRows = 4,
                OffSet = 4,
                WildIcons = new List<IconDescr> {new IconDescr(1, 1)},
                WildEnumerator = new BaseWildEnumerator(1),
                LongIcons = new List<IconDescr> {new IconDescr(1, 1)}
            };
        }

        protected override void BuildWildActivatorComponent()
        {
            // Passes icon ids 2, 3, 14 and 15.
            _components.Add(new Slot62StickyWildComponent(new List<int>{2, 3, 14, 15}));
        }

        protected override void BuildAnticipatorsActivatorComponent()
        {
            _components.Add(new Slot62AnticipatorsActivatorComponent());
        }

        protected override void BuildActionPlanBuilderComponent()
        {
            // Passes 2 as the only argument.
            _components.Add(new ReSpinActionPlanBuilderComponent(2));
        }

        protected override IEnumerable<FiveOAKFeatureComponent> BuildFiveOfAKindSpinComponents()
        {
            yield return new FiveOAKRegularSpinComponent();
        }

        protected override void BuildIPadComponent(SlotsGame game)
        {
            _components.Add(new IPadComponent(new Vector2D(-59, 0), new Vector2D(1.1f, 1.1f)));
        }

        protected override void BuildStartSlotAnimationComponent()
        {
            // Through the alias above, this creates a ReSpinStartSlotAnimationComponent.
            _components.Add(new StartSlotAnimationComponent("sound", false));
        }

        public override GameFeatureManager BuildFeatureManager(int gameSubTypeId, StartGameResponse startGame, GameSession gameSession)
        {
            return new StaticLinesBetManager(gameSubTypeId, startGame, gameSession, EventAggregator);
        }

        protected override void BuildExperienceAndEvenSendersComponents()
        {
            // There is no base call, so this hook does not add the base experience or event sender
            // components.
            _components.Add(new Slot62ReSpinAnimationComponent());
        }
    }
}
