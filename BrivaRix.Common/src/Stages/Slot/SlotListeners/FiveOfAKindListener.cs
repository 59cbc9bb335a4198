/*
 * Handles a FiveOfKinde event by loading the popup, showing it modally and then releasing the
 * event's awaiter so the waiting sender resumes. A cancellation while loading or showing is
 * swallowed, and the finally block still runs its closing steps.
 */
using System;
using System.Threading;
using BrivaRix.Common.Screens;
using BrivaRix.Common.Screens.Popups;
using Evtero;
using Plugin.Common.Slot.Events;
using static Plugin.Common.Slot.Events.ExtraWinEvents;
using Slots.Common;
using Slots.Common.Helpers;

namespace BrivaRix.Common.Stages.Slot.SlotListeners
{
    /// <summary>
    /// Shows the five-of-a-kind popup with no fade and no sharing.
    /// </summary>
    public class FiveOfAKindListener : PopupSlotListener,
        IListener<FiveOfKinde>
    {
        public FiveOfAKindListener(
            ScreenFactory screenFactory,
            CancellationToken cancellationToken,
            IViewContext screen,
            IComponentManager componentManager, IEventAggregator eventAggregator)
            : base(componentManager, screenFactory, screen, cancellationToken, eventAggregator)
        {
        }

        /// <summary>
        /// Async void, so any exception other than OperationCanceledException escapes this handler
        /// rather than reaching the sender, which waits only on the awaiter.
        /// </summary>
        public async void Handle(FiveOfKinde message)
        {
            try
            {
                // Unlike the other listeners, no slot content manager or scene name is passed, so
                // loading does not depend on a current slot.
                var popup = await _screenFactory.FiveOfKindePopup()
                    .WithCancellation(_cancellationToken);
                popup.Init();
                // The modal result is discarded, since this popup offers no choice.
                await _screen.ShowModal(popup, _cancellationToken, 0f);
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                // Always sends PopupIsClosed, even though this handler never sent PopupIsOpened.
                _eventAggregator.SendMessage<SlotEvents.PopupIsClosed>();
                message.Awaiter.Release();
            }
        }
    }
}
