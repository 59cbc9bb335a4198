/*
 * Handles the out-of-coins slot event with one of two flows, chosen by whether the message carries
 * a bet action. Each flow keeps a global overlay up and first raises an application event, so a
 * personal offer can take the popup's place. Otherwise it shows its own modal popup. The message's
 * awaiter is released before any purchase or replayed bet starts. A chosen buy posts a buy-action
 * analytics event with a new transaction funnel id, then starts the coin purchase through the top
 * panel controller using that id.
 */
using Evtero;
using Plugin.Common.Slot;
using static Plugin.Common.Slot.Events.SlotEvents;
using ReelsEngine;
using ReelsEngine.BaseGame;
using Slots.Common;
using Slots.Common.Analytics.EventStreaming.Enums;
using Slots.Common.Payments;
using System;
using System.Threading;
using BrivaRix.Common.Screens;
using BrivaRix.Common.Screens.Popups;
using BrivaRix.Common.Stages.Panels;

namespace BrivaRix.Common.Stages.Slot.SlotListeners
{
    internal class OutOfCoinsSlotListener : AbstractFreeSpinListenerListener, IListener<global::Plugin.Common.Slot.Events.SlotEvents.OutOfCoinsPopup>
    {
        private readonly ApplicationEventsAggregator _applicationEventsAggregator;
        /// <summary>
        /// Not readonly, because Dispose clears it.
        /// </summary>
        private TopPanelControllerBase _topPanelController;

        public OutOfCoinsSlotListener(
            ApplicationEventsAggregator applicationEventsAggregator,
            TopPanelControllerBase topPanelController,
            IComponentManager componentManager,
            ScreenFactory screenFactory,
            IViewContext screen,
            GraphicsSlotGame<BaseReelsGame> currentSlot,
            CancellationToken cancellationToken,
            IEventAggregator eventAggregator)
            : base(componentManager, screenFactory, screen, currentSlot, cancellationToken, eventAggregator)
        {
            _applicationEventsAggregator = applicationEventsAggregator;
            _topPanelController = topPanelController;
        }
        /// <summary>
        /// A null action selects the running-out-of-coins popup; a non-null one selects the
        /// insufficient-funds popup, which can run that action again.
        /// </summary>
        public void Handle(global::Plugin.Common.Slot.Events.SlotEvents.OutOfCoinsPopup message)
        {
            if (message.Action == null)
            {
                ShowRunningOutOfCoinsPopup(message.Awaiter);
            }
            else
            {
                ShowInsufficientFundsPopup(message.Awaiter, message.Action);
            }
        }

        /// <summary>
        /// Started without being awaited by Handle, so Handle returns before the popup appears;
        /// completion is signalled only through the awaiter.
        /// </summary>
        protected async void ShowRunningOutOfCoinsPopup(Awaiter awaiter)
        {
            // The overlay is disposed when the using block ends, which comes after the purchase
            // call or after an early return.
            using (Static.OverlayManager.ShowGlobalOverlay())
            {
                try
                {
                    var result = await _applicationEventsAggregator.RaiseEvent(ApplicationEventType.RunOutOfMoney);
                    // When a personal offer was displayed, it replaces this popup, and the flow
                    // ends right after releasing the awaiter.
                    if (result.HasFlag(EventResultFlags.PerosonalOfferDisplayed))
                    {
                        awaiter.Release();
                        return;
                    }

                    var popup = await _screenFactory.OutOfCoinsPopup();
                    // Shown with a default token, which can never be cancelled, instead of the
                    // listener's token, with a fade of 0.85.
                    var popupResult = await _screen.ShowModal(popup, new CancellationToken(), 0.85f);
                    // Released before acting on the result, so buying coins starts only after the
                    // waiting side has been let go.
                    awaiter.Release();
                    if (popupResult == OutOfCoinsPopupResult.BuyCoins)
                    {
                        // A new funnel id per purchase links the analytics event to the BuyCoins
                        // call below.
                        var eventStreamPaymentsWriter = _topPanelController.EventStreamWritersFactory.CreatePaymentsWriterWithNewTranFunnelId();
                        eventStreamPaymentsWriter.PostUserBuyActionEvent(BuyActionSource.RunOrNoCoin, _topPanelController.DeviceInfo);
                         _topPanelController.BuyCoins(eventStreamPaymentsWriter.TranFunnelId, TransactionSource.RunOutOfCoins);
                    }
                }
                catch (OperationCanceledException)
                {
                }
            }
        }
        
        protected async void ShowInsufficientFundsPopup(Awaiter awaiter, Action betAction)
        {
            using (Static.OverlayManager.ShowGlobalOverlay())
            {
                try
                {
                    // This flow raises RunOutOfCoins, while the running-out flow raises
                    // RunOutOfMoney.
                    var result = await _applicationEventsAggregator.RaiseEvent(ApplicationEventType.RunOutOfCoins);

                    if (result.HasFlag(EventResultFlags.PerosonalOfferDisplayed))
                    {
                        awaiter.Release();
                        return;
                    }

                    var popup = await _screenFactory.InsufficientFundsPopup();
                    var popupResult = await _screen.ShowModal(popup, new CancellationToken(), 0.85f);
                    awaiter.Release();

                    switch (popupResult)
                    {
                        case InsufficientFundsPopupResult.BuyCoins:
                            var eventStreamPaymentsWriter = _topPanelController.EventStreamWritersFactory.CreatePaymentsWriterWithNewTranFunnelId();
                            eventStreamPaymentsWriter.PostUserBuyActionEvent(BuyActionSource.RunOrNoCoin, _topPanelController.DeviceInfo);
                            _topPanelController.BuyCoins(eventStreamPaymentsWriter.TranFunnelId, TransactionSource.RunOutOfCoins);
                            break;
                        // Play runs the bet action from the message again; any result other than
                        // BuyCoins or Play just ends the flow.
                        case InsufficientFundsPopupResult.Play:
                            betAction();
                            break;
                    }
                }
                catch (OperationCanceledException)
                {
                }
            }
        }
        
        /// <summary>
        /// Clears the controller reference after the base cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            _topPanelController = null;
        }
    }
}
