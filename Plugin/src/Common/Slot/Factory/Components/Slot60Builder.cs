/*
 * Builds a three-row slot on CommonComponentsBuilder around one long wild icon. Its id,
 * LONG_WILD_ID, is shared by the slot parameters, the action plan builder and the free-spin wild
 * component, so all three agree on it. The builder swaps in a line-less footer in max-bet mode, a
 * multiplier feature manager and a multiplier five-of-a-kind component. The icon model component
 * is created once and also handed to the resource component, so both use the same instance.
 */
using System.Collections.Generic;
using MinigameEngine;
using Evtero;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.Footer;
using Plugin.Common.Slot.Slot;
using Plugin.Common.Slot.Slot.Slot57;
using Plugin.VideoSlot;
using ReelsEngine;
using ReelsEngine.BaseGame;
using Slots.Common;
using Slots.Common.Plugin.Model;
using StartSlotAnimationComponent = Plugin.Common.Slot.Slot.StartSlotAnimationComponent;

namespace Plugin.Common.Slot.Factory.Components
{
    public class Slot60Builder : CommonComponentsBuilder
    {
        /// <summary>
        /// Id 13. Changing it here changes the parameters, the action plan and the wild activator
        /// together.
        /// </summary>
        private const int LONG_WILD_ID = 13;

        protected override FooterComponent BuildFooterComponent()
        {
            return new Plugin.Common.Slot.Footer.FooterWithoutLinesComponent() {IsMaxBetMode = true};
        }

        public override IGraphicsSlotParams GetSlotParameters()
        {
            // Icon 2 is a wild with a second argument of 1. LONG_WILD_ID is both wild and long,
            // with 3, the same as SlotRows.
            return new LongNWaysSlotParams()
            {
                SlotType = SlotType.Regular,
                SlotRows = 3,
                OffSet = 3,
                WildEnumerator = new BaseWildEnumerator(2),
                WildIcons = new List<IconDescr>
                {
                    new IconDescr(2, 1),
                    new IconDescr(LONG_WILD_ID, 3)
                },
                LongIcons = new List<IconDescr>
                {
                    new IconDescr(LONG_WILD_ID, 3)
                }
            };
        }

        public override GameFeatureManager BuildFeatureManager(int gameSubTypeId, StartGameResponse startGame, GameSession gameSession)
        {
            return new MultiplierManager(gameSubTypeId, startGame, gameSession, EventAggregator);
        }

        protected override void BuildActionPlanBuilderComponent()
        {
            // The first list holds only LONG_WILD_ID and the second holds 0.
            _components.Add(new SelectiveNWaysComponent(new List<int> { LONG_WILD_ID }, new List<int>{0}));
        }

        public override void BuildIconModelComponent()
        {
            // Kept in a local so the same instance is both registered and passed to
            // ResourceSlotComponent.
            var iconModelComponent = new DefaultIconModelComponent();
            _components.Add(iconModelComponent);
            _components.Add(new ResourceSlotComponent(iconModelComponent));
        }

        protected override void BuildBonusGameComponent()
        {
            // Passes null as its only argument.
            _components.Add(new AdvancedStartBonusComponent(null));
        }

        protected override void BuildWildActivatorComponent()
        {
            _components.Add(new FreeSpinWildComponent(LONG_WILD_ID));
        }

        protected override void BuildStartSlotAnimationComponent()
        {
            _components.Add(new StartSlotAnimationComponent("anim", true));
        }

        protected override void BuildIPadComponent(SlotsGame game)
        {
            // Added without checking the device, unlike the builders that test DeviceScreen.IsIPad
            // first.
            _components.Add(new IPadComponent(new Vector2D(-50, 12), new Vector2D(1.08f, 1.08f)));
        }

        protected override IEnumerable<FiveOAKFeatureComponent> BuildFiveOfAKindSpinComponents()
        {
            yield return new FiveOAKMultiplierSpinComponent();
        }
    }
}
