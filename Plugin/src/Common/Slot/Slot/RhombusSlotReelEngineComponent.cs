/*
 * Supplies the environment with a RhombusSlotReelEngine built from the environment's icon render
 * objects, icon model, reel config and icon enumerator.
 */
using Plugin.Common.Slot.EnvironmentComponents;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot
{
    class RhombusSlotReelEngineComponent: BaseReelEngineComponent
    {
        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            environment.ReelEngine = new RhombusSlotReelEngine(_game, environment.IconRenderObject, environment.AnimIconRenderObject, environment.IconModel, environment.ReelConfig, environment.IconEnumerator);
        }
    }
}
