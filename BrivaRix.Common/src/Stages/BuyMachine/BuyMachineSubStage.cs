/*
 * Runs the purchase flow for unlocking one slot machine. OnRun creates the popup while it fetches
 * the UnlockMachine payment page, then picks the cost entry whose gameSubTypeId matches the id
 * from SetGameSubTypeId, so that id must be set before the stage runs. A missing entry, a null
 * popup or a missing payment page leads to an error dialog and a result with Succeed false.
 * Otherwise the popup's buy event drives BuyMachine. On success, BuyMachine sets _MachineBought
 * and cancels _closePopupCts, which ends the modal wait in OnRun, and OnRun then reports that flag
 * as the stage result.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using BrivaRix.Common.Managers.TotalRewardSocial;
using BrivaRix.Common.Payment;
using BrivaRix.Common.Screens;
using BrivaRix.Common.Screens.Popups;
using Slots.Common;
using Slots.Common.Analytics;
using Slots.Common.Analytics.EventStreaming;
using Slots.Common.Authentication.SocialNetwork;
using Slots.Common.Exceptions;
using Slots.Common.Lobby.Model.Payments;
using Slots.Common.Payments;
using XLog;

namespace BrivaRix.Common.Stages.BuyMachine
{
    public class BuyMachineSubStage : BuyProductSubStageBase<StageParamsBase, BuyMachineSubStageResult>
    {
        /// <summary>
        /// Called after a successful purchase with the machine's subtype id, and awaited before the
        /// success analytics are sent.
        /// </summary>
        public delegate Task OnUpdatePurchaseScreen(int gameSubStage);

        private static readonly Logger Log = LogManager.Default.GetLogger(typeof(BuyMachineSubStage).Name);

        private readonly IPaymentFacade _paymentFacade;
        private readonly IPluginFactory _pluginFactory;
        private readonly TrsController _totalRewardController;

        private int _gameSubTypeId;
        private string _machineName;
        private ISocialService _socialService;

        private BuyMachinePopup _popup;
        private UnlockMachineCurrencyInfo _unlockMachineCostInfo;
        /// <summary>
        /// Cancels the modal popup wait. A successful purchase or OnUnload cancels it, and it is
        /// nulled once the modal ends, so BuyMachine's null check skips cancelling after that.
        /// </summary>
        private CancellationTokenSource _closePopupCts;

        public BuyMachineSubStage(ApplicationEventsAggregator applicationEventsAggregator, IScreenFactory screenFactory,
            IPaymentFacade paymentFacade, IPluginFactory pluginFactory, IGameSession gameSession,  TrsController totalRewardController, 
            ISocialService socialService, IEventStreamWritersFactory esWritersFactory)
                : base(screenFactory, gameSession, applicationEventsAggregator, socialService, esWritersFactory)
        {
            _paymentFacade = paymentFacade;
            _pluginFactory = pluginFactory;
            _totalRewardController = totalRewardController;
            _socialService = socialService;
        }

        /// <summary>
        /// Set by BuyMachine on SUCCESS or ALREADY_PURCHASED. OnRun returns it as Succeed once the
        /// popup is gone.
        /// </summary>
        private bool _MachineBought = false;
        OnUpdatePurchaseScreen _onUpdatePurchaseScreen;

        public void SetPurchaseScreenUpdate(OnUpdatePurchaseScreen onUpdate)
        {
            _onUpdatePurchaseScreen = onUpdate;
        }
        public void SetGameSubTypeId(int subType)
        {
            _gameSubTypeId = subType;

            // The slot name is resolved once here and serves as the machine label in the analytics
            // calls.
            _machineName = _pluginFactory.GetSlotName(_gameSubTypeId);
        }

        protected override async void OnRun()
        {
            Analytics.Instance.BuyMachineOpened(_machineName);

            try
            {
                var errorOccured = false;
                try
                {
                    using (Static.OverlayManager.ShowGlobalOverlay())
                    {
                        // The popup task starts before the payment page request, so both proceed
                        // together. The task is awaited only when a matching cost entry exists.
                        var popupCreateTask = ScreenFactory.BuyMachinePopup(_gameSubTypeId);

                        var paymentPage = await _paymentFacade.GetPaymentPage(PaymentType.UnlockMachine, Parent.Screen, CancellationToken);
                        var unlockMachines = paymentPage.GetCurrencyInfos<UnlockMachineCurrencyInfo>();
                        // Find yields null when no entry matches. For example, a page listing ids
                        // 3 and 5 with _gameSubTypeId 7 gives null, which is treated as an error
                        // below.
                        _unlockMachineCostInfo = unlockMachines.Find(x => x.gameSubTypeId == _gameSubTypeId);

                        if (_unlockMachineCostInfo != null)
                        {
                            _popup = await popupCreateTask;
                            errorOccured = _popup == null;
                            if (_popup != null)
                            {
                                var isCostPointsEnabled = _totalRewardController.IsEnabled;
                                // When the total reward feature is disabled, the popup gets -1
                                // instead of a points amount.
                                var costPoints = isCostPointsEnabled ? _totalRewardController.GetStatusPointsAmountForPurchase(_unlockMachineCostInfo.cost) : -1;
                                _popup.Initialize(_unlockMachineCostInfo, costPoints);
                            }
                        }
                        else
                        {
                            errorOccured = true;
                        }
                    }
                }
                catch (PaymentPageMissingException)
                {
                    errorOccured = true;
                }

                // The error path posts a failed impression (the cost info may be null here), shows
                // the error dialog and completes with Succeed false without showing the popup.
                if (errorOccured)
                {
                    EventStreamPaymentsWriter.PostMonetizationDialogImpressionEvent(_unlockMachineCostInfo, false);
                    var result = await Parent.Screen.ShowModal(await ScreenFactory.SomethingWentWrong());
                    CompleteBuyProductStage(new BuyMachineSubStageResult { Succeed = false });
                    return;
                }

                // The handlers stay attached for the lifetime of the modal and are detached in the
                // finally block below, however the modal ends.
                _popup.Close += OnPopupCloseClicked;
                _popup.BuyMachineClicked += OnBuyMachineClicked;

                try
                {
                    _closePopupCts = new CancellationTokenSource();
                    EventStreamPaymentsWriter.PostMonetizationDialogImpressionEvent(_unlockMachineCostInfo, true);
                    // The wait ends when the popup closes or when a successful purchase cancels
                    // _closePopupCts. That cancellation is caught and ignored below.
                    var result = await Parent.Screen.ShowModal(_popup, _closePopupCts.Token);
                }
                catch (TaskCanceledException)
                { }
                finally
                {
                    _popup.Close -= OnPopupCloseClicked;
                    _popup.BuyMachineClicked -= OnBuyMachineClicked;
                    _closePopupCts = null;
                }
            }
            catch (OperationCanceledException)
            { }

            // Also reached when the stage's CancellationToken aborts the payment page request, in
            // which case Succeed stays false.
            CompleteBuyProductStage(new BuyMachineSubStageResult { Succeed = _MachineBought });
        }

        private void OnPopupCloseClicked(bool obj)
        {
            EventStreamPaymentsWriter.PostMonetizationDialogUserActionEvent(_unlockMachineCostInfo, false);
        }

        /// <summary>
        /// The overlay covers the whole purchase, including the status processing and the screen
        /// update callback.
        /// </summary>
        private async void OnBuyMachineClicked()
        {
            EventStreamPaymentsWriter.PostMonetizationDialogUserActionEvent(_unlockMachineCostInfo, true);

            using (Static.OverlayManager.ShowGlobalOverlay())
            {
                await BuyMachine();
            }
        }

        private async Task BuyMachine()
        {
            Analytics.Instance.BuyMachine(_machineName);

            Log.Debug("BuyMachine flow started.");

            PaymentInfo paymentInfo;

            using (Static.OverlayManager.ShowGlobalOverlay())
            {
                paymentInfo = await _paymentFacade.Buy(
                    ProductType.BuyMachine,
                    _unlockMachineCostInfo,
                    TransactionSource.BuyMachine,
                    PaymentType.UnlockMachine,
                    EventStreamPaymentsWriter.TranFunnelId);
               
            }

            Log.Debug($"BuyMachine flow ended. PaymentStatus = {paymentInfo.Status}");

            // ALREADY_PURCHASED counts as bought, so the stage result is the same as for a fresh
            // purchase.
            if (paymentInfo.Status == PaymentStatusV2.SUCCESS || paymentInfo.Status == PaymentStatusV2.ALREADY_PURCHASED)
            {
                _MachineBought = true;
                if (_closePopupCts != null)
                {
                    // Cancelling here ends the ShowModal await in OnRun, which then completes the
                    // stage with Succeed true.
                    _closePopupCts.Cancel();
                    _closePopupCts = null;
                }

                // A success is processed on the parent screen because the popup is being closed.
                // Failures are processed on the popup, which keeps its handlers, so the buy button
                // can be pressed again.
                await ProcessPaymentStatus(Parent.Screen, paymentInfo);

                if (_onUpdatePurchaseScreen != null)
                    await _onUpdatePurchaseScreen(_gameSubTypeId);
                
                Log.Debug("BuyMachine flow ended successfully.");

                _socialService.LogFBEvent("Pay For Unlock");
                // Math.Round defaults to round-half-to-even, so a cost of 2.5 is reported as 2 and
                // 3.5 as 4.
                Analytics.Instance.BuyMachineOk(_machineName, (int)Math.Round(_unlockMachineCostInfo.cost));
            }
            else
            {
                // A user cancel is logged on its own. Any other status is logged as a failure, and
                // ERROR also logs the full payment info.
                if (paymentInfo.Status == PaymentStatusV2.USER_CANCEL)
                {
                    Analytics.Instance.BuyMachineCanceled(_machineName);
                }
                else
                {
                    Analytics.Instance.BuyMachineFailed(paymentInfo.Error);

                    if (paymentInfo.Status == PaymentStatusV2.ERROR)
                    {
                        Analytics.Instance.PaymentError(paymentInfo.ToString());
                    }
                }

                await ProcessPaymentStatus(_popup, paymentInfo);
            }
        }

        /// <summary>
        /// Null until the popup is created, and stays null when creation returns null.
        /// </summary>
        public override IViewContext Screen
        {
            get { return _popup; }
        }

        /// <summary>
        /// Cancelling ends a pending modal wait so OnRun can complete. The source is null whenever
        /// no modal is showing.
        /// </summary>
        protected override void OnUnload()
        {
            if (_closePopupCts != null)
            {
                _closePopupCts.Cancel();
            }
        }
    }
}
