/*
 * Configures a slot game on CommonGameStateMachineBuilder by supplying its slot parameters, icon
 * model, a state-machine start animation and an action-plan builder. The wild activator hook adds
 * nothing, and every other hook keeps the base behaviour.
 */
namespace Plugin.Common.Slot.Factory.Components
{
    using Plugin.Common.Slot.Components;
    using Plugin.Common.Slot.Slot;
    using Plugin.Common.Slot.Slot.Slot87;
    
    internal class Slot87Builder : CommonGameStateMachineBuilder
    {
        public override IGraphicsSlotParams GetSlotParameters()
        {
            return new WildGrizzlySlotParams();
        }

        protected override void BuildWildActivatorComponent()
        {
        }

        public override void BuildIconModelComponent()
        {
            _components.Add(new WildGrizzlyIconModelComponent());
        }

        protected override void BuildStartSlotAnimationComponent()
        {
            _components.Add(new StartSlotStateMachineAnimationComponent("sound", false));
        }

        protected override void BuildActionPlanBuilderComponent()
        {
            _components.Add(new WildGrizzlyActionPlanBuilderComponent());
        }
    }
}
