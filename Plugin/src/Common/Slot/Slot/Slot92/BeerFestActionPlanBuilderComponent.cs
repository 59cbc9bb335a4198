/*
 * Installs a BeerFestActionPlanBuilder as the environment's action plan builder. It feeds the
 * builder the environment's engine, line and activator objects, the wild and long icon lists from
 * the inherited _graphicsSlotParams, and the ordinary-wilds component given to this component's
 * constructor.
 */
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.Slot.Slot92.Wilds;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot92
{
    class BeerFestActionPlanBuilderComponent : BaseActionPlanBuilderComponent
    {
        private readonly BeerFestOrdinaryWildsComponent _ordinaryWildsComponent;

        public BeerFestActionPlanBuilderComponent(BeerFestOrdinaryWildsComponent ordinaryWildsComponent)
        {
            _ordinaryWildsComponent = ordinaryWildsComponent;
        }

        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            // Overwrites any builder already assigned to AbstractActionPlanBuilder.
            environment.AbstractActionPlanBuilder = new BeerFestActionPlanBuilder(environment.ReelEngine, environment.LineModel, environment.LineRenderObject,
                environment.AnimationName, environment.AnticipatorActivator, environment.WildActivator, environment.FeatureActivator,
                _graphicsSlotParams.WildIcons, _graphicsSlotParams.WildEnumerator, _graphicsSlotParams.LongIcons, _ordinaryWildsComponent);
        }
    }
}
