/*
 * Installs a TigerActionPlanBuilder as the environment's action plan builder. It wires the builder
 * with the environment's engine, line objects, activators and sound models, plus the wild settings
 * and the game's slot state. Animated icon sets are given as allow lists and turned into exclusion
 * lists by removing them from all icon ids.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Plugin.Common.Slot.EnvironmentComponents;
using ReelsEngine.BaseGame;

namespace Plugin.Common.Slot.Slot.Slot70
{
	internal class TigerActionPlanBuilderComponent : BaseActionPlanBuilderComponent
	{
		/// <summary>
		/// Icon ids 0 through 15; an id outside this range is never placed in an animation
		/// exclusion list.
		/// </summary>
		private readonly List<int> _allIcons = Enumerable.Range(0, 16).ToList();

		public override void ProcessEnvironment(MachineEnvironment environment)
		{
			var game = environment.GameScene as GraphicsSlotGame<BaseReelsGame>;
			// Only these ids animate in the regular game, and only 3, 14 and 15 animate in free
			// spins.
			int[] animatedRegularIcons = { 2, 3 };
			int[] animatedFreeIcons = { 3, 14, 15 };
			// Icon 3 gets no bound line in either mode; the same list object is passed for both.
			var iconsToExcludeLines = new List<int> { 3 };

			environment.AbstractActionPlanBuilder = new TigerActionPlanBuilder(
				environment.ReelEngine,
				environment.LineModel,
				environment.LineRenderObject,
				(FastString)string.Empty,
				environment.AnticipatorActivator,
				environment.WildActivator,
				environment.FeatureActivator,
				_graphicsSlotParams.WildIcons,
				_graphicsSlotParams.WildEnumerator,
				game.SlotStateListener,
				environment.RegularSpinSoundModel,
				environment.FreeSpinSoundModel,
				iconsToExcludeLines,
				iconsToExcludeLines,
				_allIcons.Except(animatedRegularIcons).ToList(),
				_allIcons.Except(animatedFreeIcons).ToList());
		}
	}
}
