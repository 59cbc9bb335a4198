/*
 * Component builder for slot 98. It reuses the slot 66 parameters and stacked-animation wrapper
 * and swaps in a static-lines bet manager, a one-entry five-of-a-kind list, an advanced scatter
 * component and a fixed iPad placement. It adds no wild activator.
 */
using System.Collections.Generic;
using Evtero;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.Factory;
using Plugin.Common.Slot.Scatter;
using Plugin.Common.Slot.Slot;
using Plugin.Common.Slot.Slot.Slot98;
using Plugin.VideoSlot;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Slot.Factory.Components
{
    internal class Slot98Builder : CommonComponentsBuilder
    {
        /// <summary>
        /// Set in BuildExperienceAndEvenSendersComponents and read by
        /// BuildActionPlanBuilderComponent, so that method must run first or the action plan
        /// builder receives null.
        /// </summary>
        private RandomVoiceComponent _randomVoiceComponent;

        public override IGraphicsSlotParams GetSlotParameters()
        {
            return new Slot.Slot66.Slot66Params();
        }

        protected override IEnumerable<FiveOAKFeatureComponent> BuildFiveOfAKindSpinComponents()
        {
            yield return new FiveOAKRegularSpinComponent();
        }

        protected override void BuildScatterGameComponent()
        {
            _components.Add(new AdvancedScatterGameComponent(new ScatterType(true, 1), true, 0.9f));
        }

        public override GameFeatureManager BuildFeatureManager(int gameSubTypeId, StartGameResponse startGame, Slots.Common.GameSession gameSession)
        {
            return new StaticLinesBetManager(gameSubTypeId, startGame, gameSession, EventAggregator);
        }

        /// <summary>
        /// Empty override, so this slot adds no wild activator component.
        /// </summary>
        protected override void BuildWildActivatorComponent()
        {
        }

        protected override void BuildIPadComponent(Slots.Common.SlotsGame game)
        {
            _components.Add(new IPadComponent(new Vector2D(-50, 12), new Vector2D(1.08f, 1.08f)));
        }

        protected override void BuildActionPlanBuilderComponent()
        {
            _components.Add(new Slot98ActionPlanBuilderComponent(_randomVoiceComponent));
        }

        protected override void BuildExperienceAndEvenSendersComponents()
        {
            // The same one-entry list is passed for both draw-order mappings.
            var drawOrderMapping = new List<int> { 1 };
            _components.Add(new DefaultIconsDrawOrderComponent(drawOrderMapping, drawOrderMapping));
            _components.Add(new Slot.Slot66.SingleStackedAnimComponent<Slot98StackedAnimationComponent>());
            // The assignment inside Add stores the component in the field and in the list at once.
            _components.Add(_randomVoiceComponent = new RandomVoiceComponent(7));
        }
    }
}
