/*
 * Makes the reels touch-area component build a MultiEngineCheatArea. The environment must be a
 * MultiEngineMachineEnvironment, because otherwise the cast yields null.
 */
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.MultiEngine;

namespace Plugin.Common.Slot
{
	internal class MultiEngineReelsTouchAreaComponent : ReelsTouchAreaComponent
	{
		protected override AbstractCheatArea CreateCheatArea(MachineEnvironment environment)
		{
			var env = environment as MultiEngineMachineEnvironment;
			return new MultiEngineCheatArea(environment.Game, env, MachineEnvironment.EventAggregator);
		}
	}
}
