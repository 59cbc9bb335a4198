/*
 * Converts server start and spin responses as the base providers do, then replaces sticky and
 * curtain icon IDs (13 and 14) in the resulting reels with random regular icons. The factory
 * registers these two converters together with the stock scatter converter.
 */
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.Plugin.Model;
using Plugin.Common.Slot.ReelNetAPI;

namespace Plugin.Common.Slot.Slot.Slot65
{
	public class Slot65StartGameResponseProvider : StartGameResponseProvider
	{
		public override ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse ConvertObject(Slots.Common.Plugin.Model.StartGameResponse response)
		{
			var result = base.ConvertObject(response);
			// Initial reels get the same replacement as spin reels, so neither special ID reaches
			// the reels shown at start.
			IconConverter.ConvertIcons(result.InitialReels, Slot65.MusketeerHelper.STICKY_ICON_ID);
			IconConverter.ConvertIcons(result.InitialReels, Slot65.MusketeerHelper.CURTAIN_ICON_ID);

			return result;
		}
	}

	public class Slot65SpinResponseProvider : SpinResponseProvider
	{
		public override ReelsEngine.BaseGame.ReelNetAPI.SpinResponse ConvertObject(Slots.Common.Plugin.Model.SpinGameResponse response)
		{
			var result = base.ConvertObject(response);
			IconConverter.ConvertIcons(result.ViewReels, Slot65.MusketeerHelper.STICKY_ICON_ID);
			IconConverter.ConvertIcons(result.ViewReels, Slot65.MusketeerHelper.CURTAIN_ICON_ID);

			return result;
		}
	}

	public class Slot65ResponseProviderFactory : ProviderFactory
	{
		public Slot65ResponseProviderFactory()
		{
			// Each registration maps a server message type to the engine response type it is
			// converted into.
			Register<SpinGameResponse, ReelsEngine.BaseGame.ReelNetAPI.SpinResponse>(new Slot65SpinResponseProvider());
			Register<Slots.Common.Plugin.Model.StartGameResponse, ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse>(new Slot65StartGameResponseProvider());
			Register<ScatterMiniGameMessage, ReelsEngine.BaseGame.ReelNetAPI.ScatterResponse>(new ScatterGameResponseProvider());
		}
	}
}
