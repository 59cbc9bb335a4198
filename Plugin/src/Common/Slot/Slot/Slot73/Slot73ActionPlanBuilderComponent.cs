/*
 * Installs a Slot73ActionPlanBuilder on the machine environment, overwriting any builder already
 * assigned there. It is wired with the environment's engine, line, animation and activator
 * objects, the wild settings from _graphicsSlotParams, and the big-icon component given at
 * construction.
 */
using Plugin.Common.Slot.EnvironmentComponents;
using ReelsEngine.BaseGame;

namespace Plugin.Common.Slot.Slot.Slot73
{
    class Slot73ActionPlanBuilderComponent: BaseActionPlanBuilderComponent
    {
        Slot73BigIconsComponent _bigIconComponent;

        public Slot73ActionPlanBuilderComponent(Slot73BigIconsComponent bigIconComponent)
        {
            _bigIconComponent = bigIconComponent;
        }

        public override void ProcessEnvironment (MachineEnvironment environment)
        {
            environment.AbstractActionPlanBuilder = new Slot73ActionPlanBuilder (environment.ReelEngine,
                environment.LineModel, environment.LineRenderObject,
                environment.AnimationName, environment.AnticipatorActivator,
                environment.WildActivator, environment.FeatureActivator, _graphicsSlotParams.WildIcons,
                _graphicsSlotParams.WildEnumerator, _bigIconComponent);
        }
    }
}
