/*
 * Plugs this slot's action plan builder into the machine environment. It first creates the respin
 * plan builder from scene objects, then passes it into a WildQueensActionPlanBuilder, which
 * replaces environment.AbstractActionPlanBuilder. ProcessEnvironment reads the scene and response
 * wrapper captured in Load, so Load has to run first.
 */
using Evtero.Scene;
using Plugin.Common.Slot.EnvironmentComponents;
using ReelsEngine;
using ReelsEngine.BaseGame;
using System.Linq;

namespace Plugin.Common.Slot.Slot.Slot75
{
	internal class WildQueensActionPlanBuilderComponent : BaseActionPlanBuilderComponent
	{
		#region Other private methods

		public override void ProcessEnvironment(MachineEnvironment environment)
		{
			// The respin builder is created first because the action plan builder takes it as a
			// constructor argument.
			WildQueensRespinPlanBuilder rpb = CreateRespinPlanBuilder(environment);
			AbstractActionPlanBuilder builder = CreateActionPlanBuilder(environment, rpb);

			environment.AbstractActionPlanBuilder = builder;
		}

		public override void Load(LoadContext context)
		{
			base.Load(context);

			_scene = context.Scene;
			_responseWrapper = context.ResponseWrapper;
		}

		private AbstractActionPlanBuilder CreateActionPlanBuilder(GameEnvironment environment, WildQueensRespinPlanBuilder respinPlanBuilder)
		{
			// The free-spin sound is the first BaseSoundSceneObject found under the scene object
			// "fs_bg"; First throws if there is none.
			return new WildQueensActionPlanBuilder(environment.ReelEngine, environment.LineModel, environment.LineRenderObject, environment.AnimationName, environment.AnticipatorActivator, environment.WildActivator, environment.FeatureActivator, respinPlanBuilder, _graphicsSlotParams.WildIcons, _graphicsSlotParams.WildEnumerator, _responseWrapper, _scene.BFSearch<SceneObject>("fs_bg").FindByType<BaseSoundSceneObject>().First());
		}

		private WildQueensRespinPlanBuilder CreateRespinPlanBuilder(GameEnvironment environment)
		{
			// The respin activator wraps the "bonus_respins" scene object, and the respin builder
			// gets only the first anticipator activator.
			var activator = new WildQueensRespinActivator(_scene.FindById<SceneObject>("bonus_respins"));
			return new WildQueensRespinPlanBuilder(environment.ReelEngine, environment.LineRenderObject, activator, environment.AnticipatorActivator[0], _scene);
		}

		#endregion Other private methods

		#region Private fields

		private SceneObject _scene;
		private ResponseWrapper _responseWrapper;

		#endregion Private fields
	}
}
