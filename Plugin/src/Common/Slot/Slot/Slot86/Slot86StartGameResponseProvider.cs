/*
 * After the base conversion, replaces ids 8 to 11 in the spun reels with random ids from 3 to 6
 * when the start response holds any free spins. Otherwise the reels are left unchanged.
 */
using Plugin.Common.Slot.ReelNetAPI;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Slot.Slot.Slot86
{
	public class Slot86StartGameResponseProvider : StartGameResponseProvider
	{
		public override ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse ConvertObject(Slots.Common.Plugin.Model.StartGameResponse response)
		{
			var startGameResponse = base.ConvertObject(response);

			// Convert low icons if we have free spins in reponse.
			if (startGameResponse.SpinResponse.FreeSpins.Count > 0)
			{
				IconConverter.ConvertLowIconsToHigh(startGameResponse.SpinedReels);
			}

			return startGameResponse;
		}
	}
}
