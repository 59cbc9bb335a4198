/*
 * Replaces the environment's reel engine with a KingGoldReelEngine, so the gold sequence can call
 * ForceUpdate.
 */
using Plugin.Common.Slot.EnvironmentComponents;

namespace Plugin.Common.Slot.Slot.Slot69
{
    class KingGoldReelEngineComponent : BaseReelEngineComponent
    {
        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            environment.ReelEngine = new KingGoldReelEngine(_game, environment.IconRenderObject, environment.AnimIconRenderObject, 
                environment.IconModel, environment.ReelConfig, environment.IconEnumerator);
        }
    }
}
