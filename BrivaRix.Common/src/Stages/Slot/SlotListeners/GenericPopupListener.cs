/*
 * Shows a generic popup for a ShowGenericPopup message, using the message's title, text lines and
 * buttons, with the popup's close button hidden while it is open; the modal result is not read.
 */
using System;
using System.Threading;
using BrivaRix.Common.Screens;
using BrivaRix.Common.Screens.Popups;
using Evtero;
using Evtero.Scene;
using Plugin.Common.Slot.Events;
using Slots.Common;
using Slots.Common.Helpers;

namespace BrivaRix.Common.Stages.Slot.SlotListeners
{
    internal class GenericPopupListener : PopupSlotListener,
        IListener<SlotEvents.ShowGenericPopup>
    {
        public GenericPopupListener(
            ScreenFactory screenFactory,
            CancellationToken cancellationToken,
            IViewContext screen,
            IComponentManager componentManager, IEventAggregator eventAggregator)
            : base(componentManager, screenFactory, screen, cancellationToken, eventAggregator)
        {
        }

        public async void Handle(SlotEvents.ShowGenericPopup message)
        {
            // Declared outside the try so the finally block can make the close button visible
            // again. It stays null if loading is cancelled, and the restore is then skipped.
            SceneObject closebtn = null;
            var awaiter = message.Awaiter;
            try
            {
                var popup = await _screenFactory.GetGenericPopup()
                    .WithCancellation(_cancellationToken);
                closebtn = popup.SceneObject.FindById<SceneObject>((FastString)"CloseBtn");
                closebtn.Visible = false;
                popup.WithTitle(message.Title).WithText(message.Lines).WithButtons(message.Buttons);
                await _screen.ShowModal(popup, _cancellationToken, 0.85f);
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                if (closebtn != null)
                {
                    closebtn.Visible = true;
                }
                // Runs after the close button is restored, on every path including cancellation.
                RemovePopup(true);
                awaiter.Release();
            }
        }
    }
}
