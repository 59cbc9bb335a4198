/*
 * Replaces the machine's reel engine with a WildMonkeysReelsEngine built from the environment's
 * icon render objects, icon model, reel config and icon enumerator, all of which must already be
 * set when this runs.
 */
using ReelsEngine.ReelsSceneObjects;

namespace Plugin.Common.Slot.Slot.Slot80
{
    using ReelsEngine;

    internal class WildMonkeysReelEngineComponent : Plugin.Common.Slot.EnvironmentComponents.BaseReelEngineComponent
    {
        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            environment.ReelEngine = new WildMonkeysReelsEngine(
                _game,
                environment.IconRenderObject,
                environment.AnimIconRenderObject,
                environment.IconModel,
                environment.ReelConfig,
                environment.IconEnumerator);
        }
    }
}
