/*
 * Ends free spins with a popup for the mode on a win, but with one shared popup on a loss.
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
	internal class CustomEndOfFreeSpinWithCommonLoseListener : EndOfFreeSpinListener
	{
		public CustomEndOfFreeSpinWithCommonLoseListener(ScreenFactory screenFactory, CancellationToken cancellationToken, IViewContext screen, Action onShow, GraphicsSlotGame<BaseReelsGame> currentSlot, IComponentManager componentManager, IEventAggregator eventAggregator)
			: base(screenFactory, cancellationToken, screen, onShow, currentSlot, componentManager, eventAggregator)
		{}

		/// <summary>
		/// With WinAmount 500 and mode 3 the path is slot/popups/freespins3/scene.object; with
		/// WinAmount 0, every mode gets slot/popups/freespins/scene.object.
		/// </summary>
		protected override string GetSceneName(End message)
		{
			if (message.WinAmount != 0)
				return string.Format("slot/popups/freespins{0}/scene.object", message.FreeSpinModeId);

			return "slot/popups/freespins/scene.object";
		}
	}
}
