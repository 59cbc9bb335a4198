/*
 * Configures a slot whose layout comes entirely from Slot66Params, with an expanding scatter of id
 * 1, a static-lines bet manager and a regular five-of-a-kind spin. No wild activator is added. The
 * experience hook replaces the base one with a single stacked-animation component parameterized by
 * the multiplier variant.
 */
using System.Collections.Generic;
using MinigameEngine;
using Evtero;
using Plugin.Common.Slot.Components.Stack;
using Plugin.Common.Slot.Scatter;
using Plugin.Common.Slot.Slot.Slot66;
using Plugin.VideoSlot;
using Slots.Common;

namespace Plugin.Common.Slot.Factory.Components
{
    public class Slot66Builder : CommonComponentsBuilder
    {
        public override IGraphicsSlotParams GetSlotParameters()
        {
            return new Slot66Params();
        }    

        protected override IEnumerable<FiveOAKFeatureComponent> BuildFiveOfAKindSpinComponents()
        {
            yield return new FiveOAKRegularSpinComponent();
        }     

        protected override void BuildScatterGameComponent()
        {
            _components.Add(new AdvancedScatterGameComponent(
                scatter: new ScatterType(isConvertTypeInt: true, scatterId: 1),
                isExpandingScatter: true,
                horizontalPosition: 0.7f));
        }

        public override GameFeatureManager BuildFeatureManager(
            int gameSubTypeId, 
            Slots.Common.Plugin.Model.StartGameResponse startGame, 
            GameSession gameSession)
        {
            return new StaticLinesBetManager(gameSubTypeId, startGame, gameSession, EventAggregator);
        }

        /// <summary>
        /// Left empty, so no wild activator is added.
        /// </summary>
        protected override void BuildWildActivatorComponent()
        {
        }

        protected override void BuildIPadComponent(SlotsGame game)
        {
            _components.Add(new IPadComponent(new Vector2D(-50, 12), new Vector2D(1.08f, 1.08f)));
        }

        protected override void BuildExperienceAndEvenSendersComponents()
        {
            // This is the only component added here, so the base experience and event sender
            // components are not added by this hook.
            _components.Add(new SingleStackedAnimComponent<MultiplierStackedAnimComponent>());
        }
    }
}
