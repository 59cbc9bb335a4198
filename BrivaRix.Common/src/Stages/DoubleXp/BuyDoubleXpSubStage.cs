/*
 * Sells the double XP multiplier through a popup. OnRun treats a true result from the base
 * initialization as failure. This class's InitializePaymentServiceAbstract returns true when the
 * offer is missing or has a non-positive cost or duration. On failure an error screen is shown and
 * the stage ends with Succeed false. Otherwise the popup stays up until it is closed, its token is
 * cancelled or the stage is cancelled. The result then reports _doubleXpBought. A buy click runs
 * the payment, and on Completed or Pending it sets that flag and cancels the popup.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BrivaRix.Common.Managers.TotalRewardSocial;
using BrivaRix.Common.Payment;
using BrivaRix.Common.Screens;
using BrivaRix.Common.Screens.Popups;
using Evtero;
using Slots.Common;
using Slots.Common.Analytics;
using Slots.Common.Analytics.EventStreaming;
using Slots.Common.Authentication.SocialNetwork;
using Slots.Common.Lobby.Model.Payments;
using Slots.Common.Payments;
using static BrivaRix.Common.Static;

namespace BrivaRix.Common.Stages.DoubleXp
{
    public class BuyDoubleXpSubStage : BuyThroughPaymentPageSubStage<StageParamsBase, BuyDoubleXpSubStageResult>
    {
        private static readonly XLog.Logger Log = XLog.LogManager.Default.GetLogger(typeof (BuyDoubleXpSubStage).Name);

        private readonly TrsController _totalRewardController;
        private readonly IPaymentFacade _paymentFacade;
        private BuyDoubleXpPopup _popup;
        /// <summary>
        /// Filled from the payment page and may be null, in which case it is still passed to the
        /// impression event in the failure path.
        /// </summary>
        private XPMultiplierCurrencyInfo _xpMultiplierCostInfo;
        /// <summary>
        /// Non-null only while the popup is shown; cancelling it ends the ShowModal await in OnRun.
        /// </summary>
        private CancellationTokenSource _closePopupCts;
        /// <summary>
        /// Set only when a purchase returns Completed or Pending, and used as the stage's Succeed
        /// value.
        /// </summary>
        private bool _doubleXpBought;

        public BuyDoubleXpSubStage(TrsController totalRewardController, ApplicationEventsAggregator applicationEventsAggregator, IScreenFactory screenFactory, IPaymentFacade paymentFacade,
            Slots.Common.IGameSession gameSession, ISocialService socialService, IEventStreamWritersFactory esWritersFactory)
            : base(screenFactory, gameSession, applicationEventsAggregator, socialService, esWritersFactory)
        {
            _totalRewardController = totalRewardController;
            _paymentFacade = paymentFacade;
        }

        protected override async void OnRun()
        {
            Analytics.Instance.DoubleXpOpened();

            try
            {
                if (await InitializePaymentServiceBase())
                {
                    //show popup about connection error
                    EventStreamPaymentsWriter.PostMonetizationDialogImpressionEvent(_xpMultiplierCostInfo, false);
                    // The error screen is awaited before the stage completes, so the user
                    // dismisses it first.
                    await Parent.Screen.ShowModal(await ScreenFactory.SomethingWentWrong());
                    CompleteBuyProductStage(new BuyDoubleXpSubStageResult {Succeed = false});
                    return;
                }

                _popup.Close += OnPopupCloseClicked;
                _popup.BuyDoubleXpClicked += OnBuyDoubleXpClicked;

                try
                //waiting for click close button/do purchase only or cancel state machine
                {
                    _closePopupCts = new CancellationTokenSource();
                    EventStreamPaymentsWriter.PostMonetizationDialogImpressionEvent(_xpMultiplierCostInfo, true);

                    // Cancelling _closePopupCts after a purchase surfaces as the
                    // TaskCanceledException caught below, which is handled the same way as an
                    // ordinary close.
                    await Parent.Screen.ShowModal(_popup, _closePopupCts.Token);
                }
                catch (TaskCanceledException)
                //running immediately go to purchase - close popup, make same result as popup close pressed
                {
                }
                finally
                {
                    // Runs on every exit from the popup, so later clicks reach no handler and
                    // OnUnload finds no source to cancel.
                    _popup.Close -= OnPopupCloseClicked;
                    _popup.BuyDoubleXpClicked -= OnBuyDoubleXpClicked;
                    _closePopupCts = null;
                }
            }
            //Operation was cancelled by user
            catch (OperationCanceledException)
            {
            }

            // Reached after the popup closes or is cancelled, or after the stage itself was
            // cancelled; Succeed is true only if a purchase completed or is pending.
            CompleteBuyProductStage(new BuyDoubleXpSubStageResult
            {
                Succeed = _doubleXpBought,
            });
        }

        protected override async Task<bool> InitializePaymentServiceAbstract()
        {
            using (OverlayManager.ShowGlobalOverlay())
            {
                var paymentPage = await _paymentFacade.GetPaymentPage(PaymentType.BuyXPMultiplier, Parent.Screen, CancellationToken, true);
                // The popup request starts before the offer is checked, but it is awaited only
                // when the offer is valid.
                var popupTask = ScreenFactory.BuyDoubleXpPopup();

                _xpMultiplierCostInfo = paymentPage.GetCurrencyInfos<XPMultiplierCurrencyInfo>().FirstOrDefault();
                // For example, a cost of 0 or a durationInMinutes of 0 makes the offer count as
                // unavailable.
                if (_xpMultiplierCostInfo == null
                    || _xpMultiplierCostInfo.cost <= 0
                    || _xpMultiplierCostInfo.durationInMinutes <= 0)
                {
                    return true;
                }

                _popup = await popupTask;
                // When the total reward controller is disabled, -1 is passed instead of a status
                // point amount.
                var statusPoints = _totalRewardController.IsEnabled
                    ? _totalRewardController.GetStatusPointsAmountForPurchase(_xpMultiplierCostInfo.cost)
                    : -1;
                //initialize popup logic
                _popup.Initialize(_xpMultiplierCostInfo, statusPoints);
            }
            return false;
        }

        private void OnPopupCloseClicked(bool obj)
        {
            EventStreamPaymentsWriter.PostMonetizationDialogUserActionEvent(_xpMultiplierCostInfo, false);
        }

        private async void OnBuyDoubleXpClicked()
        {
            EventStreamPaymentsWriter.PostMonetizationDialogUserActionEvent(_xpMultiplierCostInfo, true);
            // Keeps a global overlay up for the whole purchase, including status processing;
            // BuyDoubleXp opens a second overlay only around the Buy call.
            using (OverlayManager.ShowGlobalOverlay())
            {
                await BuyDoubleXp();
            }
        }

        private async Task BuyDoubleXp()
        {
            Analytics.Instance.BuyDoubleXp();
            Log.Debug("BuyDoubleXp flow started.");
            PaymentInfo paymentInfo;

            using (OverlayManager.ShowGlobalOverlay())
            {
                paymentInfo = await _paymentFacade.Buy(ProductType.XPMult, _xpMultiplierCostInfo, TransactionSource.BuyDblXP, PaymentType.BuyXPMultiplier, EventStreamPaymentsWriter.TranFunnelId);
            }
            Log.Debug(string.Format("BuyDoubleXp flow ended. PaymentStatus = {0}", paymentInfo.Status));

            if (paymentInfo.Status == PaymentStatusV2.Completed || paymentInfo.Status == PaymentStatusV2.Pending)
            //user made purchase and purchase was completed
            {
                _doubleXpBought = true;
                // A click can land after OnRun's finally has cleared the source, so the null check
                // avoids cancelling it.
                if (_closePopupCts != null)
                //if popup still running - need to stop it through cancel
                {
                    _closePopupCts.Cancel();
                    _closePopupCts = null;
                }

                // Success is reported against the parent screen because the popup is being
                // dismissed; failures below are reported on the popup.
                await ProcessPaymentStatus(Parent.Screen, paymentInfo, false);

                Log.Debug("BuyDoubleXp flow ended successfully.");
                // The offer cost is rounded to an int for analytics, so a cost of 4.99 is logged
                // as 5.
                Analytics.Instance.BuyDoubleXpOk(paymentInfo.ProductCost, (int) Math.Round(_xpMultiplierCostInfo.cost));
            }
            else
            //specific error for this case
            {
                // A cancellation records only the cancel event. Every other status records a
                // failure, and Failed also logs the full payment info as a payment error.
                if (paymentInfo.Status == PaymentStatusV2.Cancelled)
                {
                    Analytics.Instance.BuyDoubleXpCanceled();
                }
                else
                {
                    Analytics.Instance.BuyDoubleXpFailed(paymentInfo.Error);

                    if (paymentInfo.Status == PaymentStatusV2.Failed)
                    {
                        Analytics.Instance.PaymentError(paymentInfo.ToString());
                    }
                }

                await ProcessPaymentStatus(_popup, paymentInfo, false);
            }
        }

        public override IViewContext Screen => _popup;

        /// <summary>
        /// Cancelling ends the popup's ShowModal, so OnRun finishes with whatever _doubleXpBought
        /// holds.
        /// </summary>
        protected override void OnUnload()
        {
            //disable popup, and force close if running
            if (_closePopupCts != null)
            {
                _closePopupCts.Cancel();
            }
        }
    }

    public class BuyDoubleXpSubStageResult : BuyProductStageResultBase
    {
        /// <summary>
        /// Mirrors _doubleXpBought and is false on the error-screen path.
        /// </summary>
        public bool Succeed { get; set; }
    }
}
