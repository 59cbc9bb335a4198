namespace Plugin.Common.Slot.RespinsSlot
{
	using Plugin.Common.Slot.Footer;
	using Plugin.Common.Slot.Slot.Slot57;

	/// <summary>
	/// Auto spins of a slot with respins. Respins run from the stop straight back to the next
	/// request without passing Idle, so the auto-spin count (counted on Idle) holds while they run
	/// and a stop pressed meanwhile ends the auto spins only after them.
	/// </summary>
	internal class RespinsAutoSpinLogicComponentListener : AutoSpinGameLogicComponentListener
	{
		public RespinsAutoSpinLogicComponentListener(FooterComponent footerComponent)
			: base(footerComponent)
		{
		}
	}
}
