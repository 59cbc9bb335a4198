/*
 * Replaces the environment's reel engine with a DragonChaseReelEngine. It is built from the
 * environment's render objects, icon model, reel config and icon enumerator, so those must already
 * be set.
 */
using Evtero;
using Slots.Common.Plugin;

namespace Plugin.Common.Slot.Slot.Slot81
{
	internal class DragonChaseReelEngineComponent : EnvironmentComponents.BaseReelEngineComponent
    {
        public override void ProcessEnvironment(MachineEnvironment environment)
        {
			environment.ReelEngine = new DragonChaseReelEngine(_game, environment.IconRenderObject, environment.AnimIconRenderObject, environment.IconModel, environment.ReelConfig, environment.IconEnumerator);
        }
    }
}
