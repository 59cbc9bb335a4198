/*
 * Installs a RobinHoodActionPlanBuilder as the machine's action plan builder. It uses the
 * environment's engine, line and animation objects, the wild settings and a respin anticipation
 * activator built on the scene. Load must run before ProcessEnvironment, because _scene is only
 * set in Load.
 */
using Evtero.Scene;
using Plugin.Common.Slot.EnvironmentComponents;

namespace Plugin.Common.Slot.Slot.Slot106
{
	internal class RobinHoodActionPlanBuilderComponent : BaseActionPlanBuilderComponent
	{
		private SceneObject _scene;
		private RobinHoodReelParams _reelParameters;

		public RobinHoodActionPlanBuilderComponent(RobinHoodReelParams reelParameters)
		{
			_reelParameters = reelParameters;
		}

		public override void Load(LoadContext context)
		{
			base.Load(context);
			_scene = context.Scene;
		}

		public override void ProcessEnvironment(MachineEnvironment environment)
		{
			environment.AbstractActionPlanBuilder = new RobinHoodActionPlanBuilder(
				environment.ReelEngine,
				environment.LineModel,
				environment.LineRenderObject,
				environment.AnimationName,
				environment.AnticipatorActivator,
				environment.WildActivator,
				environment.FeatureActivator,
				_graphicsSlotParams.WildIcons,
				_graphicsSlotParams.WildEnumerator,
				new RobinHoodRespinsAnticipationActivator(_scene, environment.ReelConfig),
				_reelParameters);
		}
	}
}
