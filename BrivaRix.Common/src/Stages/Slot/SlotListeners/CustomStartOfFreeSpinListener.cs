/*
 * Picks the start-of-free-spins popup scene by free-spin mode: mode 1 loads
 * slot/popups/start_freespins1/scene.object. All other behaviour comes from
 * StartOfFreeSpinListener.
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
	internal class CustomStartOfFreeSpinListener : StartOfFreeSpinListener
	{
		public CustomStartOfFreeSpinListener(ScreenFactory screenFactory, CancellationToken cancellationToken, IViewContext screen, Action onShow, GraphicsSlotGame<BaseReelsGame> currentSlot, IComponentManager componentManager, IEventAggregator eventAggregator)
			: base(screenFactory, cancellationToken, screen, onShow, currentSlot, componentManager, eventAggregator)
		{}

		protected override string GetSceneName(Start message)
		{
			// The mode id is inserted into the path exactly as given, with no padding or check.
			return string.Format("slot/popups/start_freespins{0}/scene.object", message.FreeSpinModeId);
		}
	}
}
