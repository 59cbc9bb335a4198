/*
 * Configures a slot game on CommonComponentsBuilder with expanding wilds on four rows, long icons,
 * a progressive bonus, its own response provider factory, scatter pay and a plain BetManager. The
 * wild activator hook wires three components together through a callback. The sticky wild
 * component receives the callback by reference, and the activator is built afterwards with
 * whatever value it then holds. The experience hook does not call the base version and adds only
 * four game-specific components.
 */
namespace Plugin.Common.Slot.Factory.Components
{
    using System.Collections.Generic;

    using Evtero;
    using Plugin.Common.Slot.Components;
    using Plugin.Common.Slot.Footer;
    using Plugin.Common.Slot.Slot.Slot86;
    using ReelsEngine;
    using ReelsEngine.BaseGame.ReelNetAPI;
    using Slots.Common;
    using Slots.Common.Plugin.Model;
    using StartGameResponse = Slots.Common.Plugin.Model.StartGameResponse;
    using VideoSlot;
    using Plugin.VideoSlot;

    public class Slot86Builder : CommonComponentsBuilder
    {
        public override IGraphicsSlotParams GetSlotParameters()
        {
            // Expanding-wild layout with 4 rows and a full-reel wild enumerator for 4. Icons 28
            // and 31 are long icons with 4 as their second argument, and icons 2 and 14 are wilds
            // with 1.
            return new LongIconsSlotParams
            {
                SlotType = SlotType.ExpandingWild,
                SlotRows = 4,
                WildEnumerator = new FullReelWildEnumerator(4),
                LongIcons = new List<IconDescr>
                {
                    new IconDescr(28, 4),
                    new IconDescr(31, 4)
                },
                WildIcons = new List<IconDescr>
                {
                    new IconDescr(2, 1),
                    new IconDescr(14, 1)
                }
            };
        }

        protected override void BuildReelEngineComponent()
        {
            _components.Add(new Slot86ReelEngineComponent());
        }

        protected override void BuildBonusGameComponent()
        {
            _components.Add(new ProgressiveStartBonusComponent());
        }

        protected override void BuildActionPlanBuilderComponent()
        {
            _components.Add(new Slot86ActionPlanBuilderComponent());
        }

        public override ProviderFactory BuildResponseProviderFactory()
        {
            return new Slot86ResponseProviderFactory();
        }

        protected override void BuildScatterGameComponent()
        {
            // The scatter type is built from false and 15, and the component also receives the
            // footer.
            _components.Add(new Slot86ScatterPayComponent(new ScatterType(false, 15), FooterComponent));
        }

        protected override void BuildStartSlotAnimationComponent()
        {
            _components.Add(new Slot86StartSlotAnimationComponent("anim", false));
        }

        protected override FooterComponent BuildFooterComponent()
        {
            return new Slot86FooterComponent {IsMaxBetMode = true};
        }

        protected override void BuildIPadComponent(SlotsGame game)
        {
            // position is named while scale is passed positionally; this is allowed because the
            // named argument stays in its own position.
            _components.Add(new IPadComponent(position: new Vector2D(-50f, 12f), new Vector2D(1.08f, 1.08f)));
        }

        protected override void BuildWildActivatorComponent()
        {
            // Starts as null and is passed by ref to the sticky wild constructor, which can assign
            // it. The activator below gets the value held after that call, so the sticky wild must
            // be constructed first. Its icon ids 14 and 31 match the wild icon 14 and the long
            // icon 31 in GetSlotParameters.
            System.Action<int> setFullReelCallBack = null;
            _components.Add(new Slot86StickyWildComponent(new List<int> {14, 31 }, ref setFullReelCallBack, FooterComponent));
            _components.Add(new Slot86SubstituteWildComponent());

            // GetSlotParameters is called twice and builds a separate parameter object each time;
            // columns come from one and wild icons from the other. The activator also gets 1 and
            // the list 1, 2, 3.
            _components.Add(new Slot86WildActivatorComponent(
                this.GetSlotParameters().SlotColumns,
                this.GetSlotParameters().WildIcons,
                1,
                new List<int>() { 1, 2, 3 },
                setFullReelCallBack
            ));
        }

        public override GameFeatureManager BuildFeatureManager(int gameSubTypeId, StartGameResponse startGame, Slots.Common.GameSession gameSession)
        {
            // A line step of ten is passed to the bet manager, and no static mode is set here.
            return new BetManager(gameSubTypeId, startGame, gameSession, EventAggregator, 10);
        }

        protected override void BuildExperienceAndEvenSendersComponents()
        {
            // The progressive component gets a name convention, an object path and the values 12
            // and 0.
            _components.Add(new Slot86ProgressiveComponent(new Slot86ProgressiveNameConvention(), "slot/item.object", 12, 0));
            _components.Add(new Slot86TarzanAnimComponent());
            _components.Add(new Slot86FreeSpinsAnimComponent());
            _components.Add(new Slot86RandomVoiceComponent());
        }
    }
}
