/*
 * Environment component that sets the machine's action-plan builder to a Slot91ActionPlanBuilder.
 * The builder gets the environment's reel engine, line model and renderer, animation name and
 * activators, the wild icons and enumerator from _graphicsSlotParams, and the extra-wild component
 * passed to this constructor.
 */
namespace Plugin.Common.Slot.Slot.Slot91
{
    using Plugin.Common.Slot.EnvironmentComponents;

    internal class Slot91ActionPlanBuilderComponent : BaseActionPlanBuilderComponent
    {
        private readonly Slot91ExtraWildComponent _extraWildComponent;

        /// <summary>
        /// The same extra-wild instance goes to every builder this component creates, so they all
        /// read its current IsBonus state when building sequences.
        /// </summary>
        public Slot91ActionPlanBuilderComponent(Slot91ExtraWildComponent extraWildComponent)
        {
            _extraWildComponent = extraWildComponent;
        }

        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            // Replaces whatever builder the environment held before.
            environment.AbstractActionPlanBuilder = new Slot91ActionPlanBuilder(
                                                                                environment.ReelEngine,
                                                                                environment.LineModel,
                                                                                environment.LineRenderObject,
                                                                                environment.AnimationName,
                                                                                environment.AnticipatorActivator,
                                                                                environment.WildActivator,
                                                                                environment.FeatureActivator,
                                                                                _graphicsSlotParams.WildIcons,
                                                                                _graphicsSlotParams.WildEnumerator,
                                                                                _extraWildComponent);
        }
    }
}
