/*
 * Installs a Slot74 action plan builder into the machine environment. The builder combines the
 * environment's reel engine, line model, line renderer, animation name and activators with the
 * inherited graphics params' wild icons and enumerator. It also receives the princess and line
 * animation components given at construction.
 */
using Plugin.Common.Slot.EnvironmentComponents;
using ReelsEngine.BaseGame;

namespace Plugin.Common.Slot.Slot.Slot74
{
	internal class Slot74ActionPlanBuilderComponent : BaseActionPlanBuilderComponent
	{
		private Slot74PrincessComponent _princessComponent;
		private Slot74LineAnimationComponent _lineAnimationComponent;

		public Slot74ActionPlanBuilderComponent(Slot74PrincessComponent princessComponent, Slot74LineAnimationComponent lineAnimationComponent)
		{
			_princessComponent = princessComponent;
			_lineAnimationComponent = lineAnimationComponent;
		}

		public override void ProcessEnvironment(MachineEnvironment environment)
		{
			// This overwrites any builder already set on the environment. It reads the inherited
			// _graphicsSlotParams, so that field must be populated before ProcessEnvironment runs.
			environment.AbstractActionPlanBuilder = new Slot74ActionPlanBuilder(environment.ReelEngine, environment.LineModel, environment.LineRenderObject, environment.AnimationName, 
				environment.AnticipatorActivator, environment.WildActivator, environment.FeatureActivator, _graphicsSlotParams.WildIcons, 
				_graphicsSlotParams.WildEnumerator, _princessComponent, _lineAnimationComponent);
		}
	}
}
