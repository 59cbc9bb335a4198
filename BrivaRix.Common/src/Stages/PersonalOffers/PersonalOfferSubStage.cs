/*
 * Runs the personal offer popup as a sub stage and reports how many coins the player bought.
 * SetOffer is called before the stage runs; OnRun then creates the popup, fills it from the offer,
 * loads its background, listens for the accept button and holds a modal until its cancellation
 * token fires. A purchase that completes or pends, RefreshOffer with a null offer, and OnUnload
 * all fire that token, after which OnRun completes the stage with the stored amount. With no offer
 * set, OnRun completes at once with zero.
 */
using System;
using System.Threading;
using BrivaRix.Common.Managers.TotalRewardSocial;
using BrivaRix.Common.Payment;
using BrivaRix.Common.Screens;
using BrivaRix.Common.Screens.Popups;
using BrivaRix.Common.Stages.BuyCoins;
using Evtero;
using Slots.Common;
using Slots.Common.Analytics.EventStreaming;
using Slots.Common.Authentication.SocialNetwork;
using Slots.Common.Lobby.Model.Payments;
using Slots.Common.Lobby.Model.PersonalOffers;
using Slots.Common.Payments;
using static BrivaRix.Common.Static;

namespace BrivaRix.Common.Stages.PersonalOffers
{
    /// <summary>
    /// Shows the personal offer and buys it; the result holds the coins bought (zero when none).
    /// </summary>
    public class PersonalOfferSubStage : BuyProductSubStageBase<StageParamsBase, BuyCoinsSubStageResult>
    {
        private readonly ITrsController _trsController;
        private readonly IPaymentFacade _paymentFacade;
        /// <summary>
        /// Null until OnRun has created the popup; while it is null, RefreshOffer and Update leave
        /// the popup alone and Screen returns null.
        /// </summary>
        private PersonalOfferPopup _popup;
        private GameOffer _offer;
        /// <summary>
        /// Non-null only while the modal is being shown; each caller that cancels checks for null
        /// first, so a cancel after the modal has closed does nothing.
        /// </summary>
        private CancellationTokenSource _closePopupCts;
        private long _purchasedAmount;

        public PersonalOfferSubStage(ITrsController trsController, IPaymentFacade paymentFacade, IScreenFactory screenFactory, IGameSession gameSession,
            ApplicationEventsAggregator applicationEventsAggregator, ISocialService socialService, IEventStreamWritersFactory esWritersFactory)
            : base(screenFactory, gameSession, applicationEventsAggregator, socialService, esWritersFactory)
        {
            _trsController = trsController;
            _paymentFacade = paymentFacade;
        }

        public void SetOffer(GameOffer gameOffer)
        {
            _offer = gameOffer;
        }

        /// <summary>
        /// Shows the changed offer; a null offer (it ended) closes the popup.
        /// </summary>
        public void RefreshOffer(GameOffer gameOffer)
        {
            // The offer is stored even before the popup exists, so OnRun shows the latest one.
            _offer = gameOffer;
            if (_popup == null)
            {
                return;
            }

            if (gameOffer == null)
            {
                if (_closePopupCts != null)
                {
                    _closePopupCts.Cancel();
                }
            }
            else
            {
                ShowOffer();
            }
        }

        protected override async void OnRun()
        {
            try
            {
                if (_offer != null)
                {
                    _popup = await ScreenFactory.PersonalOfferPopup();
                    ShowOffer();
                    await _popup.LoadCustomBackground(_offer.backgroundUrl);

                    _popup.AcceptOfferClicked += OnAcceptOfferClicked;
                    try
                    {
                        _closePopupCts = new CancellationTokenSource();
                        EventStreamPaymentsWriter.PostMonetizationDialogImpressionEvent(Cost(), true);
                        await Parent.Screen.ShowModal(_popup, _closePopupCts.Token);
                    }
                    catch (OperationCanceledException)
                    {
                    }
                    finally
                    {
                        _popup.AcceptOfferClicked -= OnAcceptOfferClicked;
                        // Cleared once the modal has ended, so a later RefreshOffer or OnUnload
                        // does not cancel a spent token.
                        _closePopupCts = null;
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }

            // Reached whether the modal was cancelled or no offer was set; the amount stays 0
            // unless OnAcceptOfferClicked recorded a purchase first.
            CompleteBuyProductStage(new BuyCoinsSubStageResult { Amount = _purchasedAmount });
        }

        public override void Update(GameTime time)
        {
            base.Update(time);
            if (_popup != null)
            {
                _popup.Update(time);
            }
        }

        public override IViewContext Screen => _popup;

        protected override void OnUnload()
        {
            if (_closePopupCts != null)
            {
                _closePopupCts.Cancel();
            }
        }

        private void ShowOffer()
        {
            _popup.SetAmountOfCoins(_offer.coins);
            _popup.SetCost(_offer.cost);
            _popup.SetEndTime(_offer.endTime);
            _popup.SetMgapEnabled(_offer.mgapEnabled);
            // No status line when total rewards is off.
            _popup.SetTrsPoints(_trsController.IsEnabled ? _trsController.GetStatusPointsAmountForPurchase(_offer.cost) : 0);
        }

        private CoinsCurrencyInfo Cost()
        {
            // The discounted quantity is the plain coin count: an offer of 5000 coins gives
            // quantity 5000 and quantityWithDiscount 5000.
            return new CoinsCurrencyInfo { cost = _offer.cost, quantity = _offer.coins, quantityWithDiscount = _offer.coins };
        }

        private async void OnAcceptOfferClicked()
        {
            var cost = Cost();
            EventStreamPaymentsWriter.PostMonetizationDialogUserActionEvent(cost, true);

            PaymentInfo paymentInfo;
            using (OverlayManager.ShowGlobalOverlay())
            {
                // The global overlay stays up for the whole Buy call and is disposed when the
                // await returns or throws.
                paymentInfo = await _paymentFacade.Buy(ProductType.PersonalOffer, cost, TransactionSource.PaymentPopup, PaymentType.IAP, EventStreamPaymentsWriter.TranFunnelId);
            }

            // Pending is treated like Completed: the coins are recorded, the modal is closed and
            // the status is shown on the parent screen, since the popup is going away.
            if (paymentInfo.Status == PaymentStatusV2.Completed || paymentInfo.Status == PaymentStatusV2.Pending)
            {
                _purchasedAmount = (long)cost.quantityWithDiscount;
                if (_closePopupCts != null)
                {
                    _closePopupCts.Cancel();
                }
                await ProcessPaymentStatus(Parent.Screen, paymentInfo);
            }
            else
            {
                // The popup stays open so the player can try again.
                await ProcessPaymentStatus(_popup, paymentInfo);
            }
        }
    }
}
