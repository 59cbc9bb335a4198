/*
 * Installs WildQueensReelsEngine as the environment's reel engine.
 */
using Plugin.Common.Slot.EnvironmentComponents;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot75
{
	internal class WildQueensReelEngineComponent : BaseReelEngineComponent
	{
		#region Other private methods

		public override void ProcessEnvironment(MachineEnvironment environment)
		{
			// Built from the icon model, reel config and icon enumerator already on the
			// environment, so those must be set before this component processes it.
			environment.ReelEngine = new WildQueensReelsEngine(_game, environment.IconRenderObject, environment.AnimIconRenderObject, environment.IconModel, environment.ReelConfig, environment.IconEnumerator);
		}
		#endregion Other private methods
	}
}
