/*
 * Picks a win or a lose popup scene for the end of free spins from one shared folder, whatever the
 * free-spin mode.
 */
using Evtero;
using BrivaRix.Common.Screens;
using System;
using System.Threading;
using Plugin.Common.Slot;
using ReelsEngine.BaseGame;
using ReelsEngine.EventArgs.FreeSpins;
using Slots.Common;

namespace BrivaRix.Common.Stages.Slot.SlotListeners
{
	internal class EndOfFreeSpinLoseWinListener : EndOfFreeSpinListener
	{
		public EndOfFreeSpinLoseWinListener(ScreenFactory screenFactory, CancellationToken cancellationToken, IViewContext screen, Action onShow, GraphicsSlotGame<BaseReelsGame> currentSlot, IComponentManager componentManager, IEventAggregator eventAggregator)
			: base(screenFactory, cancellationToken, screen, onShow, currentSlot, componentManager, eventAggregator)
		{}

		/// <summary>
		/// string.Format with no arguments returns the path unchanged; any nonzero WinAmount gives
		/// win.object, and 0 gives lose.object.
		/// </summary>
		protected override string GetSceneName(End message)
		{
			if (message.WinAmount != 0)
				return string.Format("slot/popups/freespins/win.object");
			
			return "slot/popups/freespins/lose.object";
		}
	}
}
