using Plugin.Common.Slot.ReelNetAPI;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Slot.Slot.Slot86
{
	public class Slot86SpinResponseProvider : SpinResponseProvider
	{
		public override SpinResponse ConvertObject(SpinGameResponse response)
		{
			var spinResponse = base.ConvertObject(response);

			// Convert 16 icons to random low icons if we have no win line.
			if (spinResponse.WinLines == null || spinResponse.WinLines.Count == 0)
			{
				// A symbol of 16 is only shown when it belongs to a win.
				IconConverter.ConvertIcons(spinResponse.ViewReels, 16);
			}

			// Runs on every spin, after the swap of 16.
			IconConverter.ConvertTarzanIcons(spinResponse.ViewReels);
			return spinResponse;
		}
	}
}
