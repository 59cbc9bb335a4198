/*
 * Replaces the environment's action plan builder with a FreeFallActionPlanBuilder. The builder is
 * wired to the reel engine, the line and icon render objects, the activators and the wild icon
 * settings, and it receives the ways flag given at construction.
 */
using Evtero;
using Evtero.Actions;
using Evtero.Scene;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot57
{
    internal class FreeFallActionPlanBuilderComponent : Plugin.Common.Slot.EnvironmentComponents.BaseActionPlanBuilderComponent
    {
        private readonly bool _isNWays;

        public FreeFallActionPlanBuilderComponent(bool isNWays = false)
        {
            _isNWays = isNWays;
        }

        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            // Expects the reel engine installed by FreeFallReelEngineComponent. With any other
            // engine type the `as` cast gives null, and that null is what the builder receives.
            var reelsEngine = environment.ReelEngine as FreeFallReelsEngine;

            environment.AbstractActionPlanBuilder = new FreeFallActionPlanBuilder(reelsEngine, environment.LineModel,
                environment.LineRenderObject, environment.AnimIconRenderObject, (FastString)"anim0", (FastString)"anim1", 200f, 0, 
                environment.AnticipatorActivator, environment.WildActivator, environment.FeatureActivator, 
                _graphicsSlotParams.WildIcons, _graphicsSlotParams.WildEnumerator ,_isNWays);
        }
    }
}
