/*
 * Installs a DiamondSantaActionPlanBuilder, wired with a splash line animation, into the machine
 * environment. Load must run before ProcessEnvironment, because the context stored in Load
 * supplies the scene that the splash animation is created with.
 */
using System.Linq;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;

namespace Plugin.Common.Slot.Slot.Slot104
{
	class DiamondSantaActionPlanBuilderComponent : Plugin.Common.Slot.EnvironmentComponents.BaseActionPlanBuilderComponent
	{
		private LoadContext _loadContext;

		public override void Load(LoadContext context)
		{
			base.Load(context);
			_loadContext = context;
		}

		public override void ProcessEnvironment(MachineEnvironment environment)
		{
			var actionPlanBuilder = CreateActionPlanBuilder(environment);
			environment.AbstractActionPlanBuilder = actionPlanBuilder;
		}

		private AbstractActionPlanBuilder CreateActionPlanBuilder(GameEnvironment environment)
		{
			// The splash animation takes plain icon indices, while the builder gets the full
			// WildIcons descriptors and pulls the indices out itself.
			var wildIcons = _graphicsSlotParams.WildIcons.Select(x => x.IconIndex).ToList();
			var sprateLineAnimation = new DiamondSantaSplashLineAnimation(_loadContext.Scene, environment.ReelEngine, wildIcons, new DiamondSantaLinesMap(environment.ReelEngine.ReelConfig));

			return new DiamondSantaActionPlanBuilder(environment.ReelEngine, environment.LineModel, environment.LineRenderObject,
				environment.AnimationName, environment.AnticipatorActivator, environment.WildActivator, environment.FeatureActivator, _graphicsSlotParams.WildIcons, _graphicsSlotParams.WildEnumerator, sprateLineAnimation);
		}
	}
}
