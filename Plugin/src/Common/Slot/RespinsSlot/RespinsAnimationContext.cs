/*
 * Gathers the environment, reels game, scene and response wrapper from a load context for respin
 * animations. SpinResult is read from the wrapper on each access and falls back to the game
 * response's last spin result when no current one is set.
 */
namespace Plugin.Common.Slot.RespinsSlot
{
	using Evtero.Scene;
	using ReelsEngine;
	using ReelsEngine.BaseGame;
	using Plugin.Common.Slot.Slot;
	using Slots.Common.Plugin.Model;

	internal class RespinsAnimationContext
	{
		public GameEnvironment GameEnvironment { get; private set; }
		public BaseReelsGame ReelsGame { get; private set; }
		public SceneObject GameScene { get; private set; }

		private readonly ResponseWrapper _responseWrapper;
		public SpinResult SpinResult { get { return _responseWrapper.SpinResult ?? _responseWrapper.GameResponse.lastSpinResult; } }

		public RespinsAnimationContext(LoadContext loadContext)
		{
			GameEnvironment = loadContext.GameEnvironment;
			GameScene = loadContext.GameScene;
			ReelsGame = loadContext.ReelsGame;
			_responseWrapper = loadContext.ResponseWrapper;
		}
	}
}
