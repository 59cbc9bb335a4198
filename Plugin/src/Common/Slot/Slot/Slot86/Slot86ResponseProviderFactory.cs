/*
 * Registers one converter per network response type so spin and start-game responses go through
 * the Slot86 providers and scatter mini-game messages through the shared scatter provider.
 */
using Plugin.Common.Slot.ReelNetAPI;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Slot.Slot.Slot86
{
	public class Slot86ResponseProviderFactory : ProviderFactory
	{
		public Slot86ResponseProviderFactory()
		{
			Register<SpinGameResponse, SpinResponse>(new Slot86SpinResponseProvider());
			Register<Slots.Common.Plugin.Model.StartGameResponse, ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse>(new Slot86StartGameResponseProvider());
			Register<ScatterMiniGameMessage, ScatterResponse>(new ScatterGameResponseProvider());
		}
	}
}
