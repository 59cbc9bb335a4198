/*
 * Installs the custom plan builder into the machine environment. It wires in the environment's
 * engine, line model, renderer and activators, plus the wild icon settings from the inherited
 * graphics parameters and the substitute wild component given to the constructor.
 */
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.Components;

namespace Plugin.Common.Slot.Slot.Slot108
{
    internal class Slot108ActionPlanBuilderComponent : BaseActionPlanBuilderComponent
    {
	    private readonly Slot108SubstituteWildComponent _substituteWildComponent;

	    public Slot108ActionPlanBuilderComponent(Slot108SubstituteWildComponent substituteWildComponent)
	    {
		    _substituteWildComponent = substituteWildComponent;
	    }

        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            environment.AbstractActionPlanBuilder = new Slot108ActionPlanBuilder(
	            environment.ReelEngine, environment.LineModel,
                environment.LineRenderObject, environment.AnimationName,
	            environment.AnticipatorActivator, environment.WildActivator, environment.FeatureActivator,
				_graphicsSlotParams.WildIcons, _graphicsSlotParams.WildEnumerator, _substituteWildComponent);
        }
    }
}
