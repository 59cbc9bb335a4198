/*
 * Shows the gift free-spins popup for a GiftFreeSpins message, optionally shifted over the slot
 * and filled with the spin count and the free-spin flag. A finally block then removes the popup
 * and releases the message's awaiter.
 */
using System;
using System.Threading;
using BrivaRix.Common.Screens;
using BrivaRix.Common.Screens.Popups;
using Evtero;
using Plugin.Common.Slot;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.EventArgs.FreeSpins;
using Slots.Common;
using Slots.Common.Helpers;

namespace BrivaRix.Common.Stages.Slot.SlotListeners
{
    internal class GiftFreeSpinListener : AbstractFreeSpinListenerListener,
        IListener<GiftFreeSpins>
    {
        public GiftFreeSpinListener(
            ScreenFactory screenFactory,
            IViewContext screen,
            GraphicsSlotGame<BaseReelsGame> currentSlot,
            IComponentManager componentManager,
            CancellationToken cancellationToken, IEventAggregator eventAggregator)
            : base(componentManager, screenFactory, screen, currentSlot, cancellationToken, eventAggregator)
        {
            _screenFactory = screenFactory;
            _screen = screen;
        }

        public async void Handle(GiftFreeSpins message)
        {
            GiftFreeSpinsPopup popup = null;
            var awaiter = message.Awaiter;
            try
            {
                popup = await _screenFactory.GiftFreeSpinsPopup().WithCancellation(_cancellationToken);
                if (PopupConfig.NeedCenterOverSlot)
                {
                    // Reads _currentSlot without a null check, so a slot must be set whenever
                    // NeedCenterOverSlot is on.
                    popup.SceneObject.Model.Position += new Vector2D(_currentSlot.ContestPanelWidth*0.5f, 0);
                }

                popup.Init(message.Count, message.FreeSpin);   
                // The modal gets a default token, so the listener's token can cancel only the
                // loading of the popup and not the modal once it is shown.
                await _screen.ShowModal(popup, default(CancellationToken), 0.85f);
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                RemovePopup(true);
                awaiter.Release();
            }
        }
    }
}
