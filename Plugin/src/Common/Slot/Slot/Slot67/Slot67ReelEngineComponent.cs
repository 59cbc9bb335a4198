/*
 * Installs a Slot67ReelsEngine as the environment's reel engine, built from the environment's icon
 * render objects, icon model, reel config and icon enumerator, so these must already be set.
 */
using Evtero;

namespace Plugin.Common.Slot.Slot.Slot67
{
    class Slot67ReelEngineComponent : Plugin.Common.Slot.EnvironmentComponents.BaseReelEngineComponent
    {
        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            environment.ReelEngine = new Slot67ReelsEngine(
                _game,
                environment.IconRenderObject,
                environment.AnimIconRenderObject,
                environment.IconModel,
                environment.ReelConfig,
                environment.IconEnumerator);
        }
    }
}
