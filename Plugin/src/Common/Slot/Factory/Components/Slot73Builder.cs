/*
 * Sets up a slot whose big stacked icons are drawn by one Slot73BigIconsComponent held in a field.
 * The action plan builder gets that instance, and the same instance is later added to _components,
 * so both work on one object. The other overrides add a start animation, a five-of-a-kind
 * component and a fixed iPad transform, and leave the wild activator empty.
 */
using System.Collections.Generic;
using Evtero;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.Factory;
using Plugin.Common.Slot.Slot;
using Plugin.Common.Slot.Slot.Slot73;
using Slots.Common;

namespace Plugin.Common.Slot.Factory.Components
{
    class Slot73Builder : CommonComponentsBuilder
    {
        /// <summary>
        /// Created with the builder, so every component that gets it shares this one instance; the
        /// path is a format string with two placeholders.
        /// </summary>
        private Slot73BigIconsComponent _bigIconComponent = new Slot73BigIconsComponent("stacked_anim/icon_{0}_3x{1}.object");
        protected override void BuildStartSlotAnimationComponent()
        {
            // Passes "sound" and false to the standard start-slot animation.
            _components.Add(new StartSlotAnimationComponent("sound", false));
        }

        protected override IEnumerable<FiveOAKFeatureComponent> BuildFiveOfAKindSpinComponents()
        {
            yield return new FiveOAKRegularSpinComponent();
        }
        protected override void BuildWildActivatorComponent() { }

        protected override void BuildActionPlanBuilderComponent()
        {
            // Holds a reference to the shared big-icon component rather than creating its own.
            _components.Add(new Slot73ActionPlanBuilderComponent(_bigIconComponent));
        }

        protected override void BuildIPadComponent(SlotsGame game)
        {
            _components.Add(new IPadComponent(new Vector2D(-59, 0), new Vector2D(1.1f, 1.1f)));
        }

        protected override void BuildExperienceAndEvenSendersComponents()
        {
            // Registers the same big-icon instance that the action plan builder already holds, so
            // it is listed in _components only here.
            _components.Add(_bigIconComponent);
        }
    }
}
