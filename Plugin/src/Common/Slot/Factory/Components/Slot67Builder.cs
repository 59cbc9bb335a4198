/*
 * Builds a six-column, four-row slot with super symbols, where ids 13 to 17 each appear in three
 * sizes. Slot67-specific action plan builder, icon model, reel engine and start animation replace
 * the defaults. The experience hook adds a big-icon animation and a multiplier component, each
 * given a path format string; the multiplier one also receives FooterComponent. The iPad component
 * is added only when the device reports an iPad.
 */
using System.Collections.Generic;
using MinigameEngine;
using Evtero;
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.Slot.Slot67;
using Plugin.VideoSlot;
using ReelsEngine;
using Slots.Common;

namespace Plugin.Common.Slot.Factory.Components
{
    public class Slot67Builder : CommonComponentsBuilder
    {
        public override IGraphicsSlotParams GetSlotParameters()
        {
            // Each id from 13 to 17 is listed three times, with equal second and third arguments
            // of 2, 3 and 4, giving fifteen entries. SymbolReels holds 1 through 4.
            return new BigIconsSlotParams 
            {
                SlotRows = 4,
                SlotColumns = 6,
                OffSet = 4,
                WildEnumerator = new BaseWildEnumerator(1),
                SuperSymbols = new List<Symbol>
                {
                    new Symbol(13, 2, 2), new Symbol(13, 3, 3), new Symbol(13, 4, 4),
                    new Symbol(14, 2, 2), new Symbol(14, 3, 3), new Symbol(14, 4, 4),
                    new Symbol(15, 2, 2), new Symbol(15, 3, 3), new Symbol(15, 4, 4),
                    new Symbol(16, 2, 2), new Symbol(16, 3, 3), new Symbol(16, 4, 4),
                    new Symbol(17, 2, 2), new Symbol(17, 3, 3), new Symbol(17, 4, 4)
                },
                SymbolReels = new[]{1, 2, 3, 4},
                WildIcons = new List<IconDescr>
                {
                    new IconDescr(2, 1)
                },
                LongIcons = new List<IconDescr>
                {
                    new IconDescr(2, 1)
                }
            };
        }

        protected override void BuildActionPlanBuilderComponent()
        {
            _components.Add(new BaseActionPlanBuilderComponent<Slot67ActionPlanBuilder>());
        }

        protected override void BuildStartSlotAnimationComponent()
        {
            _components.Add(new Slot67StartSlotAnimationComponent());
        }

        public override void BuildIconModelComponent()
        {
            _components.Add(new Slot67IconModelComponent());
        }

        protected override void BuildReelEngineComponent()
        {
            _components.Add(new Slot67ReelEngineComponent());
        }

        /// <summary>
        /// Left empty, so there is no wild activator even though icon 2 is declared both wild and
        /// long.
        /// </summary>
        protected override void BuildWildActivatorComponent()
        {
        }

        protected override IEnumerable<FiveOAKFeatureComponent> BuildFiveOfAKindSpinComponents()
        {
            yield return new FiveOAKRegularSpinComponent();
        }

        public override GameFeatureManager BuildFeatureManager(
            int gameSubTypeId, 
            Slots.Common.Plugin.Model.StartGameResponse startGame, 
            GameSession gameSession)
        {
            return new StaticLinesBetManager(gameSubTypeId, startGame, gameSession, EventAggregator);
        }

        protected override void BuildIPadComponent(SlotsGame game)
        {
            // Other devices get no iPad component.
            if (game.DeviceScreen.IsIPad)
            {
                _components.Add(new IPadComponent(new Vector2D(-59, 0), new Vector2D(1.1f, 1.1f)));
            }
        }

        protected override void BuildExperienceAndEvenSendersComponents()
        {
            // Takes a format string with placeholders {0} to {2}. There is no base call, so the
            // base experience components are not added by this hook.
            _components.Add(new Slot67BigIconAnimationComponent("stacked_anim/icon_{0}_{1}x{2}.object"));
            // Takes a format string with placeholders {0} to {3}. FooterComponent is read at the
            // time this hook runs.
            _components.Add(
                new Slot67MultiplierComponent(FooterComponent, "x{0}_anims/wild_x{1}_{2}x{3}.object"));
        }
    }
}
