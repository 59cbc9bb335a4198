/*
 * Runs the buy-back step of a lost round: it opens a payments funnel, runs a nested cost-lookup
 * state that fills a shared payment callback, and records whether the offer dialog was shown. It
 * then plays the lose animations, shows the buy-back screen and waits for close or buy. It posts
 * the choice, then either sends a close request or runs a nested purchase state. The currency info
 * kept in a field links these steps, so Handle must set it before the wait and result methods read
 * it.
 */
#region

using System;
using System.Threading.Tasks;
using BrivaRix.Common.Stages.DOS.Enums;
using Slots.Common;
using Slots.Common.Analytics.EventStreaming;
using Slots.Common.Analytics.EventStreaming.Enums;
using Slots.Common.Analytics.EventStreaming.Events;
using Slots.Common.Analytics.EventStreaming.Payments;
using UserAction = BrivaRix.Common.Stages.DOS.Enums.UserAction;

#endregion

namespace BrivaRix.Common.Stages.DOS.DosStates
{
    /// <summary>
    /// Loss offer with a paid buy-back. It fetches the price, shows the offer, then closes or buys.
    /// </summary>
    public class DosBuyBackState : DosCollectableState
    {
        #region Private fields

        /// <summary>
        /// Copied from the payment callback in Handle. It stays null when the cost lookup yields no
        /// currency info, and the result event then reports the default cost.
        /// </summary>
        private Slots.Common.Lobby.Model.Payments.CurrencyInfoBase _currencyInfo;

        #endregion

        public override async Task Handle(IDosContext dosContext)
        {
            // Each run gets a new funnel id. The purchase state is handed this writer's id, so its
            // events join the same funnel.
            IEventStreamPaymentsWriter esPaymentsWriter = dosContext.EventStreamWritersFactory.
                CreatePaymentsWriterWithNewTranFunnelId();
            esPaymentsWriter.PostUserBuyActionEvent(BuyActionSource.DOS_BUY_BACK, dosContext.DeviceInfo,
                ApplicationState.BACKGROUND_GAME);

            // One callback instance serves both the cost lookup and the purchase, carrying the
            // currency info between them.
            var paymentCallback = new DosPaymentCallBack(dosContext, DosPaymentType.DosBuyBack);
            // On failure the impression is still posted, as not shown, before the exception goes
            // on up.
            try
            {
                await
                    dosContext.ProcessState(new DosCurrencyCostsState(DosPaymentType.DosBuyBack, paymentCallback,
                        dosContext));
                _currencyInfo = paymentCallback.CurrencyInfo;
            }
            catch
            {
                _currencyInfo = paymentCallback.CurrencyInfo;
                esPaymentsWriter.PostMonetizationDialogImpressionEvent(_currencyInfo, false);
                throw;
            }
            esPaymentsWriter.PostMonetizationDialogImpressionEvent(_currencyInfo, true);
            if (_currencyInfo != null)
                dosContext.DosScreen.UpdateBuyBackText(_currencyInfo.cost);
            // The lose animations finish before the screen switches to its buy-back view.
            await dosContext.DosScreen.ShowLoseAnimations();
            // The screen is told whether the player has any TrsPoints.
            await dosContext.DosScreen.ToBuyBackState(dosContext.DosDataProvider.TrsPoints > 0);

            ButtonType buttonType = await WaitPressed(dosContext);
            await ProcessResult(buttonType, dosContext, paymentCallback, esPaymentsWriter);
            // Set after the result is processed, whichever button was pressed.
            dosContext.DosState = new DosHideState(HideState.HideBuyBack);
        }

        private async Task<ButtonType> WaitPressed(IDosContext dosContext)
        {
            // WhenAny yields whichever wait finishes first, and the second await takes that task's
            // button value.
            ButtonType buttonType =
                await await Task.WhenAny(dosContext.DosScreen.WaitClosePressed(), dosContext.DosScreen.WaitBuyBackPressed());
            UserAction userAction = UserAction.Close;
            // Any button other than close counts as choosing the buy-back.
            if (buttonType != ButtonType.CloseButton)
            {
                userAction = UserAction.GetLoosingReward;
            }
                // Option index 3 marks buy-back in this event. It reads _currencyInfo, so it must
                // run after Handle has set it.
                EventStream.PostEvent(new DosUserBetActionResultEvent(dosContext.DosDataProvider.Token, (int)userAction,
                    dosContext.DosDataProvider.CurrentRound + 1, 3,
                    dosContext.DosDataProvider.LoseOption.coinsReward, _currencyInfo != null ? _currencyInfo.cost : default));
            return buttonType;
        }

        private async Task ProcessResult(ButtonType buttonType, IDosContext dosContext, IDosPaymentCallBack paymentCallback, IEventStreamPaymentsWriter esPaymentsWriter)
        {
            // Reported as accepted for every button except close.
            esPaymentsWriter.PostMonetizationDialogUserActionEvent(_currencyInfo, buttonType != ButtonType.CloseButton);
            if (buttonType == ButtonType.CloseButton)
            {
                // Sends a server close request through the base class. A cancellation there is
                // swallowed, so the exit state is still set afterwards.
                await Close(dosContext);
                dosContext.DosState = new DOSExitState();
            }
            else
            {
                // The purchase runs only when the cost lookup produced currency info. Otherwise
                // nothing is bought.
                if (paymentCallback.CurrencyInfo != null)
                {
                    await dosContext.ProcessState(new DosBuyState(dosContext.PaymentFacade, dosContext.GameSession,
                        DosPaymentType.DosBuyBack, paymentCallback, esPaymentsWriter.TranFunnelId,
                        Slots.Common.Payments.TransactionSource.MONETIZATION_DIALOG, 3));
                }
            }
        }
    }
}
