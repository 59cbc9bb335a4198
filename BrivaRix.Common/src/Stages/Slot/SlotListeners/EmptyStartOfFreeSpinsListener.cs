/*
 * Starts free spins with no popup at all: the waiting flow is released at once, and only the
 * background changes.
 */
using Evtero;
using BrivaRix.Common.Screens;
using System;
using System.Threading;
using Plugin.Common.Slot;
using static Plugin.Common.Slot.Events.SoundEvents;
using ReelsEngine.BaseGame;
using ReelsEngine.EventArgs.FreeSpins;
using Slots.Common;

namespace BrivaRix.Common.Stages.Slot.SlotListeners
{
	internal class EmptyStartOfFreeSpinsListener : StartOfFreeSpinListener
	{
		public EmptyStartOfFreeSpinsListener(ScreenFactory screenFactory, CancellationToken cancellationToken, IViewContext screen, Action onShow, GraphicsSlotGame<BaseReelsGame> currentSlot, IComponentManager componentManager, IEventAggregator eventAggregator)
			: base(screenFactory, cancellationToken, screen, onShow, currentSlot, componentManager, eventAggregator)
		{}

		/// <summary>
		/// The awaiter is released first, so nothing waits on a popup. With CurrentFreeSpins 0 a
		/// StartFreeSpinsClose message is also sent, and the free-spins background is shown in
		/// every case.
		/// </summary>
		public override void Handle(Start message)
		{
			message.Awaiter.Release();

			if (message.CurrentFreeSpins == 0)
				_eventAggregator.SendMessage<StartFreeSpinsClose>();
			ShowFreeSpinsBg();
		}
	}
}
