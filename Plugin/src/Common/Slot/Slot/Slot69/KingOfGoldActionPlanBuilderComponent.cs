/*
 * Installs a KingGoldActionPlanBuilder as the environment's action plan builder, combining the
 * engine, line and icon parts with the wild icons and enumerator from the graphics parameters.
 */
using Plugin.Common.Slot.EnvironmentComponents;

namespace Plugin.Common.Slot.Slot.Slot69
{
    class KingOfGoldActionPlanBuilderComponent : BaseActionPlanBuilderComponent
    {
        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            environment.AbstractActionPlanBuilder = new KingGoldActionPlanBuilder(environment.ReelEngine, environment.LineModel, environment.LineRenderObject, environment.AnimationName, environment.AnticipatorActivator, environment.WildActivator, environment.FeatureActivator, _graphicsSlotParams.WildIcons,_graphicsSlotParams.WildEnumerator, environment.SlotScene, environment.IconModel);
        }
    }
}
