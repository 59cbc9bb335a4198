/*
 * Installs a Slot98ActionPlanBuilder on the machine environment. It wires the builder with the
 * environment's engine, line model, renderer and activators, the wild settings from the graphics
 * slot params, and the RandomVoiceComponent supplied at construction.
 */
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.EnvironmentComponents;

namespace Plugin.Common.Slot.Slot.Slot98
{
    internal class Slot98ActionPlanBuilderComponent : BaseActionPlanBuilderComponent
    {
        private readonly RandomVoiceComponent _randomVoiceComponent;

        public Slot98ActionPlanBuilderComponent(RandomVoiceComponent randomVoiceComponent)
        {
            _randomVoiceComponent = randomVoiceComponent;
        }

        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            // Anticipator, wild and feature activators are read from the environment at this
            // point, so the components that fill them must process the environment first.
            environment.AbstractActionPlanBuilder = new Slot98ActionPlanBuilder(environment.ReelEngine, environment.LineModel, environment.LineRenderObject,
                                                          environment.AnimationName, environment.AnticipatorActivator,
                                                          environment.WildActivator, environment.FeatureActivator, _graphicsSlotParams.WildIcons,
                                                          _graphicsSlotParams.WildEnumerator, _randomVoiceComponent);
        }
    }
}
