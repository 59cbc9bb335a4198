using ReelsEngine.BaseGame.ReelNetAPI;

namespace Plugin.Common.Slot.Components.ProgressPanel
{
	/// <summary>
	/// What a slot bonus ended with: the pick the server answered and the progressive prize won.
	/// </summary>
	internal class SlotBonusResult
	{
		public ScatterInfo ScatterInfo { get; set; }

		public double ProgressivePrize { get; set; }
	}
}
