/*
 * Installs a FreeFallReelsEngine as the environment's reel engine, built from the game, the icon
 * render objects, the icon model, the reel config and the icon enumerator.
 * FreeFallActionPlanBuilderComponent later reads it back as this type.
 */
using ReelsEngine;
using Plugin.Common.Slot.EnvironmentComponents;

namespace Plugin.Common.Slot.Slot.Slot57
{
    internal class FreeFallReelEngineComponent : BaseReelEngineComponent
    {
        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            environment.ReelEngine = new FreeFallReelsEngine(_game, environment.IconRenderObject,
                environment.AnimIconRenderObject, environment.IconModel, environment.ReelConfig, environment.IconEnumerator);
        }
    }
}
