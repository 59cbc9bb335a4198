/*
 * Handles the end of free spins by switching the footer out of free-spin mode and clearing its
 * idle-skip flag.
 */
using Plugin.Common.Slot.Footer;
using Plugin.VideoSlot;
using ReelsEngine.EventArgs.FreeSpins;

namespace Plugin.Common.Slot.Slot.Slot69
{
	class FooterKingOfGoldComponent : FooterWithGameStateMachine
	{
		public override void Handle(End message)
		{
			_footer.SetFreeSpinMode(false);
			_skipIdle = false;
		}
	}
}
