/*
 * Shows the big-win animation popup as a modal dialog whenever a BigWin message arrives.
 */
using BrivaRix.Common.Screens;
using BrivaRix.Common.Screens.Popups;
using BrivaRix.Common.Utils;
using Evtero;
using static Plugin.Common.Slot.Events.ExtraWinEvents;
using static Plugin.Common.Slot.Events.SlotEvents;
using Slots.Common;
using Slots.Common.Helpers;
using System;

namespace BrivaRix.Common.Stages.Slot.SlotListeners 
{
	public class BigWinListener : PopupSlotListener, IListener<BigWin>
	{
		public BigWinListener(IComponentManager componentManager, ScreenFactory screenFactory, IViewContext screen, System.Threading.CancellationToken cancellationToken, IEventAggregator eventAggregator)
			: base(componentManager, screenFactory, screen, cancellationToken, eventAggregator)
		{
		}

        /// <summary>
        /// This method is async void, so no caller can await it; completion is signalled through
        /// message.Awaiter instead. The finally block releases the awaiter and sends PopupIsClosed
        /// on every exit, including cancellation. Cancellation itself is swallowed, so the popup
        /// simply does not appear.
        /// </summary>
        public async void Handle(BigWin message)
		{
			try
			{
				BigWinPopup animPopup = await _screenFactory.BigWinPopup().WithCancellation(_cancellationToken);

				animPopup.Init();
				await _screen.ShowModal(animPopup, _cancellationToken);
			}
			catch (OperationCanceledException)
			{
			}
            finally
            {
                _eventAggregator.SendMessage<PopupIsClosed>();
                message.Awaiter.Release();
            }
		}
	}
}
