/*
 * Runs the deposit box offer as a modal over the parent screen. It builds the screen, shows the
 * balance and picks the maxed-out or normal look. It then loads the deposit box payment page
 * behind a global overlay and shows its cost and matching status points. A close press completes
 * the stage with an empty result. A buy press sends a buy event and completes with Buy set. Any
 * exception during the run is logged, after which the stage is completed with an empty result.
 */
using System;
using System.Threading.Tasks;
using BrivaRix.Common.Managers.TotalRewardSocial;
using BrivaRix.Common.Payment;
using BrivaRix.Common.Screens;
using BrivaRix.Common.Screens.DepositBox;
using BrivaRix.Common.Screens.Overlay;
using Evtero;
using Slots.Common;
using static Slots.Common.Events.DepositBoxEvents;
using Slots.Common.Exceptions;
using Slots.Common.Lobby.Model.Payments;

namespace BrivaRix.Common.Stages.DepositBox
{
    public class DepositBoxSubStage : StageBase<DepositBoxStageParams, DepositBoxStageResult>
    {
        private static readonly XLog.Logger Logger = XLog.LogManager.Default.GetLogger(typeof(DepositBoxSubStage).Name);

        /// <summary>
        /// Assigned asynchronously in OnRun, so it is null until the screen factory returns;
        /// OnUnload goes through DisposeIfNotNull.
        /// </summary>
        private DepositBoxScreen _depositBoxScreen;
        private readonly IPaymentFacade _paymentFacade;
        private readonly IScreenFactory _screenFactory;
        private readonly ITrsController _trsController;
        private readonly RequestFacade _requestFacade;
        private readonly IEventAggregator _eventAggregator;
        private readonly ILoadingOverlayManager _overlay;

        public override IViewContext Screen => _depositBoxScreen;

        public DepositBoxSubStage(IScreenFactory screenFactory, IPaymentFacade paymentFacade, ITrsController trsController, RequestFacade requestFacade, IEventAggregator eventAggregator, ILoadingOverlayManager overlay)
        {
            _paymentFacade = paymentFacade;
            _screenFactory = screenFactory;
            _trsController = trsController;
            _eventAggregator = eventAggregator;
            _overlay = overlay;
            _requestFacade = requestFacade;
        }

        protected override async void OnRun()
        {
            try
            {
                _depositBoxScreen = await _screenFactory.DepositBoxScreen();

                _depositBoxScreen.SetBalance(Parameters.Balance);

                if (this.Parameters.IsMaxedOut)
                {
                    _depositBoxScreen.ToMaxedOutState();
                }
                else
                {
                    _depositBoxScreen.ToNormalState();
                }

                // Awaited before the button handlers are attached and before the modal is shown,
                // so a payment page failure jumps to the catch blocks and the screen is never
                // displayed.
                await UpdatePaymentInfo();

                _depositBoxScreen.ClosePressed += () => CompleteStage(new DepositBoxStageResult());

                _depositBoxScreen.BuyPressed += () => 
                    {
                        _eventAggregator.SendMessage(new DepositBoxBuyFromScreenEvent());
                        CompleteStage(new DepositBoxStageResult()
                        {
                            Buy = true
                        });
                    };

                // Passes the stage's completion task, which only the close and buy handlers above
                // complete during normal use.
                await Parent.Screen.ShowModal<DepositBoxStageResult>(_depositBoxScreen, StageCompletionSource.Task);

            }
            catch (OperationCanceledException e)
            {
                Logger.Error("Operation Canceled for Deposit Box Stage", e);
            }
            catch (AnalyticException e)
            {
                Logger.Error("No Payment Page for Deposit Box", e);
            }
            catch (Exception e)
            {
                Logger.Error("Unknown Exception in Deposit Box Stage", e);
            }
    
            // Reached after the modal returns and after any caught exception, so every error path
            // still ends the stage with an empty, non-buy result.
            CompleteStage(new DepositBoxStageResult());
        }

        private async Task UpdatePaymentInfo()
        {
            PaymentPage paymentPage;

            try
            {
                // The overlay is disposed when the using block exits, whether the repeated request
                // returns or throws.
                using (_overlay.ShowGlobalOverlay())
                {
                    paymentPage =
                        await _requestFacade.CallAndRepeatWhileFails(
                            async () =>
                                await _paymentFacade.GetPaymentPage(PaymentType.DepositBox, _depositBoxScreen, CancellationToken, true),
                            _depositBoxScreen, CancellationToken, show: true, overlay: true);
                }
            }
            catch (Exception e)
            {
                // Every failure is rewrapped, including a cancellation, so OnRun logs it under the
                // payment page message rather than the cancellation message.
                throw new AnalyticException("DepositBox Payment Page Failed", e);
            }

            // Uses only the first deposit box entry. This indexing sits outside the try above, so
            // an empty result throws straight into OnRun's general catch.
            var depositBoxCurrencyInfo = paymentPage.GetCurrencyInfos<DepositBoxCurrencyInfo>()[0];

            // Status points are derived from the same cost by the total reward controller, so the
            // screen shows both values for one price.
            UpdatePaymentInfoView(depositBoxCurrencyInfo.cost,
                _trsController.GetStatusPointsAmountForPurchase(depositBoxCurrencyInfo.cost));
        }

        private void UpdatePaymentInfoView(double cost, int statusPoints)
        {   
            _depositBoxScreen.SetCost(cost);
            _depositBoxScreen.SetStatusPoints(statusPoints);
        }

        protected override void OnUnload()
        {
            base.OnUnload();
            _depositBoxScreen.DisposeIfNotNull();
        }
    }

    public class DepositBoxStageParams : StageParamsBase
    {
        /// <summary>
        /// Shown on the screen unchanged at the start of the run.
        /// </summary>
        public double Balance { get; set; }
        /// <summary>
        /// True selects the maxed-out screen state, and false selects the normal state.
        /// </summary>
        public bool IsMaxedOut { get; set; }
    }

    public class DepositBoxStageResult : StageResultBase
    {
        /// <summary>
        /// True only when the stage was completed by the buy button; close presses and errors leave
        /// it false.
        /// </summary>
        public bool Buy { get; set; } 
    }
}
