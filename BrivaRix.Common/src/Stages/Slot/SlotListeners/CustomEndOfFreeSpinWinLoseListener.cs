/*
 * Picks the end-of-free-spins popup by outcome, choosing between a separate win scene and a lose
 * scene.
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
	internal class CustomEndOfFreeSpinWinLoseListener : EndOfFreeSpinListener
	{
		public CustomEndOfFreeSpinWinLoseListener(ScreenFactory screenFactory, CancellationToken cancellationToken, IViewContext screen, Action onShow, GraphicsSlotGame<BaseReelsGame> currentSlot, IComponentManager componentManager, IEventAggregator eventAggregator)
			: base(screenFactory, cancellationToken, screen, onShow, currentSlot, componentManager, eventAggregator)
		{}

		/// <summary>
		/// Any nonzero WinAmount selects the win scene; only a WinAmount of exactly 0 selects the
		/// lose scene, whatever the free-spin mode.
		/// </summary>
		protected override string GetSceneName(End message)
		{
			if (message.WinAmount != 0)
				return "slot/popups/freespins_win/scene.object";

			return "slot/popups/freespins_lose/scene.object";
		}
	}
}
