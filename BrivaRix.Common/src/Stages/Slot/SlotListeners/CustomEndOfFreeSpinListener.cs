/*
 * Chooses the end-of-free-spins popup scene by free-spin mode, so each mode gets its own popup:
 * mode 2 loads slot/popups/freespins2/scene.object.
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
	internal class CustomEndOfFreeSpinListener : EndOfFreeSpinListener
	{
		public CustomEndOfFreeSpinListener(ScreenFactory screenFactory, CancellationToken cancellationToken, IViewContext screen, Action onShow, GraphicsSlotGame<BaseReelsGame> currentSlot, IComponentManager componentManager, IEventAggregator eventAggregator)
			: base(screenFactory, cancellationToken, screen, onShow, currentSlot, componentManager, eventAggregator)
		{}

		/// <summary>
		/// Only the scene path is overridden here; showing the popup is left to
		/// EndOfFreeSpinListener.
		/// </summary>
		protected override string GetSceneName(End message)
		{
			return string.Format("slot/popups/freespins{0}/scene.object", message.FreeSpinModeId);
		}
	}
}
