/*
 * Installs a RobinHoodReelEngine, built from the game and the environment's renderers, icon model,
 * reel config and icon enumerator, as the machine's reel engine.
 */
using Plugin.Common.Slot.EnvironmentComponents;

namespace Plugin.Common.Slot.Slot.Slot106
{
	internal class RobinHoodReelEngineComponent : BaseReelEngineComponent
	{
		public override void ProcessEnvironment(MachineEnvironment environment)
		{
			environment.ReelEngine = new RobinHoodReelEngine(_game, environment.IconRenderObject,
				environment.AnimIconRenderObject, environment.IconModel, environment.ReelConfig, environment.IconEnumerator);
		}
	}
}
