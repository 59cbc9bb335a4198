/*
 * Shows the mega-win popup for a MegaWin event and, whatever the outcome, sends PopupIsClosed and
 * releases the message's awaiter. If loading or showing the popup is cancelled, the exception is
 * swallowed and the finally block still runs.
 */
using Evtero;
using static Plugin.Common.Slot.Events.ExtraWinEvents;
using Slots.Common;
using Slots.Common.Analytics.EventStreaming.Enums;
using Slots.Common.Helpers;
using BrivaRix.Common.Screens;
using System;
using System.Threading;
using BrivaRix.Common.Screens.Popups;

namespace BrivaRix.Common.Stages.Slot.SlotListeners
{
    public class MegaWinListener : PopupSlotListener, IListener<MegaWin>
    {
        public MegaWinListener(IComponentManager componentManager, ScreenFactory screenFactory, IViewContext screen, CancellationToken cancellationToken, IEventAggregator eventAggregator)
            : base(componentManager, screenFactory, screen, cancellationToken, eventAggregator)
        {
        }

        public async void Handle(MegaWin message)
        {
            try
            {
                var popup = await _screenFactory.MegaWinPopup().WithCancellation(_cancellationToken);
                popup.Init();
                await _screen.ShowModal(popup, _cancellationToken);
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                // The closed message is sent before the awaiter is released, both inside finally,
                // so they happen even after cancellation.
                _eventAggregator.SendMessage<global::Plugin.Common.Slot.Events.SlotEvents.PopupIsClosed>();
                message.Awaiter.Release();
            }
        }
    }
}
