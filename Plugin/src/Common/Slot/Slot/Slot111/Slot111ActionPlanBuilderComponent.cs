/*
 * Puts a Slot111 action plan builder into the machine environment. The builder is made from the
 * environment's reel engine, line model, line renderer and activators, plus wild icon data from
 * _graphicsSlotParams and the injected random voice component.
 */
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.EnvironmentComponents;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ActionPlans = ReelsEngine.BaseGame.ActionPlans;

namespace Plugin.Common.Slot.Slot.Slot111
{
    internal class Slot111ActionPlanBuilderComponent : BaseActionPlanBuilderComponent
    {
        /// <summary>
        /// Passed unchanged to each builder created in ProcessEnvironment.
        /// </summary>
        private readonly RandomVoiceComponent _randomVoiceComponent;

        public Slot111ActionPlanBuilderComponent(RandomVoiceComponent randomVoiceComponent)
        {
            _randomVoiceComponent = randomVoiceComponent;
        }

        /// <summary>
        /// Each call creates a new builder, overwriting whatever builder the environment held
        /// before.
        /// </summary>
        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            // Installs the Slot111 builder into the environment so the engine uses it in place of
            // the default.
            environment.AbstractActionPlanBuilder = new Slot111ActionPlanBuilder(
                environment.ReelEngine,
            environment.LineModel,
            environment.LineRenderObject,
            environment.AnimationName,
            environment.AnticipatorActivator,
            environment.WildActivator,
            environment.FeatureActivator,
            _graphicsSlotParams.WildIcons,
            _graphicsSlotParams.WildEnumerator,
                _randomVoiceComponent);
        }
    }
}
