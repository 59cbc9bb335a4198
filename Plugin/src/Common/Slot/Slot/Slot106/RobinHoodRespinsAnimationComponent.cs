/*
 * On Initialize, creates a RobinHoodRespinsAnimationBuilder and registers it on the respins state
 * machine. The builder gets the shared reel params, the game environment's action plan builder
 * (fetched as RobinHoodActionPlanBuilder) and the info, big video and sticky activator objects
 * built from the load context.
 */
using Plugin.Common.Slot.RespinsSlot;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace Plugin.Common.Slot.Slot.Slot106
{
	internal class RobinHoodRespinsAnimationComponent : Plugin.Common.Slot.RespinsSlot.RespinsAnimationComponent
	{
		private readonly RobinHoodReelParams _parameters;

		public RobinHoodRespinsAnimationComponent(RobinHoodReelParams parameters)
		{
			_parameters = parameters;
		}

		public override void Initialize()
		{
			var stateMachine = LoadContext.GameEnvironment.GetGameStateMachine<RespinsStateMachine<SpinResponse>>();
			var builder = new RobinHoodRespinsAnimationBuilder(_parameters, LoadContext.GameEnvironment.GetActionPlanBuilder<RobinHoodActionPlanBuilder>(),
				new RespinsAnimationContext(LoadContext), new RobinHoodRespinsInfo(LoadContext.Scene),
				new RobinHoodRespinsBigVideo(LoadContext.Scene, LoadContext.ContentManager),
				new RobinHoodRespinsStickyActivator(LoadContext.ReelsGame), MachineEnvironment.EventAggregator);
			SetAnimation(stateMachine, builder);
		}
	}
}
