/*
 * Produces the animation that the respin state machine plays for each respin step, building every
 * plan through the shared action plan builder. Each method takes the current spin response and
 * returns an interval action. The stop steps read the response's view reels, and the post-stop
 * steps also read its win lines.
 */
namespace Plugin.Common.Slot.RespinsSlot
{
	using Evtero;
	using Evtero.Actions;
	using ReelsEngine.BaseGame;
	using ReelsEngine.BaseGame.ReelNetAPI;
	
	/// <summary>
	/// Every step method is virtual, so a slot can replace a single animation and keep the default
	/// for the rest.
	/// </summary>
	internal class DefaultRespinsAnimationBuilder : IRespinsAnimationBuilder
	{
		private readonly BaseActionPlanBuilder _actionPlanBuilder;
		/// <summary>
		/// Config and sound model are looked up through the context on each call rather than cached
		/// at construction.
		/// </summary>
		private readonly RespinsAnimationContext _context;

		public DefaultRespinsAnimationBuilder(BaseActionPlanBuilder actionPlanBuilder, RespinsAnimationContext context)
		{
			_actionPlanBuilder = actionPlanBuilder;
			_context = context;
		}

		public virtual AbstractIntervalAction RespinsRecoveryAnimation(SpinResponse current)
		{
			// By default recovery has no animation, so the reels are shown as they are when
			// respins are restored.
			return new EmptyAction();
		}

		public virtual AbstractIntervalAction RespinsToMakeRequestAnimation(SpinResponse current)
		{
			// Respins reuse the free-spin reel config and sounds for every start, stop and line
			// animation.
			return _actionPlanBuilder.BuildStartSpinPlan(_context.ReelsGame.GameConfig.FreeSpinConfig, _context.GameEnvironment.FreeSpinSoundModel, _context.ReelsGame.GameConfig.AnticipationConfig);
		}

		public virtual AbstractIntervalAction MakeRequestToStopBeginRespinsAnimation(SpinResponse current)
		{
			// Both stop animations use the anticipated stop plan, so reel anticipation also
			// applies on respins.
			return _actionPlanBuilder.BuildStopAnticipatedSpinPlan(current.ViewReels, _context.ReelsGame.GameConfig.AnticipationConfig, _context.ReelsGame.GameConfig.FreeSpinConfig, _context.GameEnvironment.FreeSpinSoundModel);
		}

		public virtual AbstractIntervalAction StopToBeginRespinsAnimation(SpinResponse current)
		{
			// The begin, continue and end post-stop steps all build the same line animation, so
			// only the response's win lines and view reels make them differ.
			return _actionPlanBuilder.BuildFreeSpinsLineAnimation(current.WinLines, current.ViewReels, _context.ReelsGame.GameConfig.FreeSpinConfig, _context.GameEnvironment.FreeSpinSoundModel);
		}

		public virtual AbstractIntervalAction MakeRequestToStopRespinsAnimation(SpinResponse current)
		{
			// This is the same plan as the begin-respins stop, so the first respin and later
			// respins stop the reels the same way.
			return _actionPlanBuilder.BuildStopAnticipatedSpinPlan(current.ViewReels, _context.ReelsGame.GameConfig.AnticipationConfig, _context.ReelsGame.GameConfig.FreeSpinConfig, _context.GameEnvironment.FreeSpinSoundModel);
		}

		public virtual AbstractIntervalAction StopToRespinsAnimation(SpinResponse current)
		{
			return _actionPlanBuilder.BuildFreeSpinsLineAnimation(current.WinLines, current.ViewReels, _context.ReelsGame.GameConfig.FreeSpinConfig, _context.GameEnvironment.FreeSpinSoundModel);
		}

		public virtual AbstractIntervalAction StopToEndRespinsAnimation(SpinResponse current)
		{
			return _actionPlanBuilder.BuildFreeSpinsLineAnimation(current.WinLines, current.ViewReels, _context.ReelsGame.GameConfig.FreeSpinConfig, _context.GameEnvironment.FreeSpinSoundModel);
		}
	}
}
