/*
 * Runs the offer to replay a bonus game for payment: it loads the bonus-purchase payment page and
 * a popup, shows the popup modally, and acts on the player's choice to close, share or buy.
 * Initialize must run first, since the popup, share event and purchase read the values it stores.
 * Every path ends in CompleteBuyProductStage, and listeners learn the outcome through the
 * CloseRequest, ShareBonusGame and PointsChanged events.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BrivaRix.Common.Payment;
using BrivaRix.Common.Screens;
using BrivaRix.Common.Screens.Popups;
using BrivaRix.Common.Stages;
using Plugin;
using Plugin.Common.Minigame;
using Plugin.MiniGame;
using Slots.Common;
using Slots.Common.Analytics;
using Slots.Common.Analytics.EventStreaming;
using Slots.Common.Authentication.SocialNetwork;
using Slots.Common.Lobby.Model.Payments;
using Slots.Common.Payments;
using XLog;

namespace BrivaRix.Common.Stages.PayToReplay
{
    public class PayToReplaySubStage : BuyThroughPaymentPageSubStage<StageParamsBase, PayToReplaySubStageResult>
    {
        public event EventHandler<BonusGameShareEventArgs> ShareBonusGame;
        public event EventHandler<CloseRequestEventArgs> CloseRequest;
        public event EventHandler<CountChangedEventArgs> PointsChanged;
        private static readonly Logger Log = LogManager.Default.GetLogger(typeof(PayToReplaySubStage).Name);
        private readonly IPaymentFacade _paymentFacade;
        private BuyPayToReplayPopup _popup;
        /// <summary>
        /// Created just before the popup is shown, cleared in OnRun's finally and after an approved
        /// purchase, and cancelled by OnUnload while set.
        /// </summary>
        private CancellationTokenSource _closePopupCts;
        /// <summary>
        /// Set only by an approved or approved-after-cancel payment, and reported as Succeed in the
        /// final result.
        /// </summary>
        private bool _payToReplayBought;
        /// <summary>
        /// First PayToReplayCurrencyInfo on the payment page, or null if it has none; it is shown
        /// in the popup and passed to the purchase.
        /// </summary>
        private CurrencyInfoBase _payToReplayCurrencyInfo;

        private IBonusGamePlugin _bonusGamePlugin;
        private double _winAmount;
        private double _initialBet;
        private int _subGameId;
        private StartParams _startParams;

        public PayToReplaySubStage(ApplicationEventsAggregator applicationEventsAggregator, IScreenFactory screenFactory, IPaymentFacade paymentFacade, IGameSession gameSession, ISocialService socialService, IEventStreamWritersFactory esWritersFactory)
            : base(screenFactory, gameSession, applicationEventsAggregator, socialService, esWritersFactory)
        {
            _paymentFacade = paymentFacade;
        }

        public void Initialize(IBonusGamePlugin bonusGamePlugin, double winAmount, double intialBet, int subGameId, StartParams startParams)
        {
            _bonusGamePlugin = bonusGamePlugin;
            _winAmount = winAmount;
            _initialBet = intialBet;
            _subGameId = subGameId;
            _startParams = startParams;
        }

        protected override async void OnRun()
        {
            Analytics.Instance.BuyReplayBonusGameOpened();
            bool isError = false;
            try
            {
                // A true result counts as an initialization failure: the error popup is shown and
                // the stage completes with IsError true and Succeed false, skipping the offer.
                var paymentServiceInit = await InitializePaymentServiceBase();
                if (paymentServiceInit)
                {
                    var popup = await ScreenFactory.SomethingWentWrong();
                    await Parent.Screen.ShowModal(popup, fade: 0.85f);

                    CompleteBuyProductStage(new PayToReplaySubStageResult(true, false));
                    return;
                }
                try
                {
                    // A fresh token source for each showing lets an approved purchase or an unload
                    // of the stage cancel this modal.
                    _closePopupCts = new CancellationTokenSource();
                    var result = await Parent.Screen.ShowModal(_popup, _closePopupCts.Token, fade: 0.85f);
                    switch (result)
                    {
                        case PayToReplayPopupResult.Close:
                            FireCloseRequest(false);
                            break;
                        case PayToReplayPopupResult.CloseAndShare:
                            if (ShareBonusGame != null)
                            {
                                // The win amount is cast to long, truncating toward zero, so
                                // 1234.7 is shared as 1234.
                                ShareBonusGame.Invoke(_bonusGamePlugin, new BonusGameShareEventArgs((long)_winAmount, _subGameId));
                            }
                            FireCloseRequest(true);
                            break;
                        case PayToReplayPopupResult.BuyReplayBonusGame:
                            // The global overlay stays up for the whole purchase, including the
                            // status processing and close request inside BuyReplayBonusGame.
                            using (Static.OverlayManager.ShowGlobalOverlay())
                            {
                                await BuyReplayBonusGame();
                            }
                            break;
                        default:
                            break;
                    }
                }
                catch (TaskCanceledException)
                {
                    // Cancellation here counts as an error; TaskCanceledException derives from
                    // OperationCanceledException, so this handler takes it before the outer one,
                    // which closes without setting the error flag.
                    isError = true;
                    FireCloseRequest(false);
                }
                finally
                {
                    _closePopupCts = null;
                }
            }
            catch (OperationCanceledException)
            {
                FireCloseRequest(false);
            }
            // Reached on every path except the early return, so closing, sharing and declined or
            // approved purchases all complete the stage here.
            CompleteBuyProductStage(new PayToReplaySubStageResult(isError, _payToReplayBought));
        }

        protected override async Task<bool /* return true if error occurred during initialization */> InitializePaymentServiceAbstract()
        {
            using (Static.OverlayManager.ShowGlobalOverlay())
            {
                // The popup is started without awaiting so it loads while the payment page is
                // fetched, and is awaited only once the page is ready.
                var popupCreateTask = ScreenFactory.BuyPayToReplayPopup();

                var paymentPage = await _paymentFacade.GetPaymentPage(PaymentType.BonusPurchase, Parent.Screen, CancellationToken, true);

                _popup = await popupCreateTask;

                _payToReplayCurrencyInfo = paymentPage.GetCurrencyInfos<PayToReplayCurrencyInfo>().FirstOrDefault();

                _popup.Initialize(_payToReplayCurrencyInfo, _winAmount,_initialBet);
            }
            return false;
        }

        /// <summary>
        /// Used after a purchase that was not approved: it reports the win amount through
        /// PointsChanged with false, then asks listeners to close without sharing.
        /// </summary>
        private void CloseAndPointChanged()
        {
            PointsChanged.Invoke(null, new CountChangedEventArgs(_winAmount, false));
            FireCloseRequest(false);
        }

        private void FireCloseRequest(bool isShared)
        {
            // With no subscriber the close request is dropped.
            var args = new CloseRequestEventArgs(isShared);
            if (CloseRequest != null)
            {
                CloseRequest.Invoke(this, args);
            }
        }

        private async Task BuyReplayBonusGame()
        {
            Analytics.Instance.BuyReplayBonusGame();
            Log.Debug("BuyReplayBonusGame flow started.");
            PaymentInfo paymentInfo;
            using (Static.OverlayManager.ShowGlobalOverlay())
            {
                paymentInfo = await _paymentFacade.Buy(
                ProductType.Payment, _payToReplayCurrencyInfo, TransactionSource.PaymentPopup, PaymentType.BonusPurchase, EventStreamPaymentsWriter.TranFunnelId);
            }

            Log.Debug(string.Format("BuyReplayBonusGame flow ended. PaymentStatus = {0}", paymentInfo));
            // Both approved states count as a purchase; every other status, including Cancelled
            // and Error, takes the else branch.
            if (paymentInfo.Status == PaymentStatusV2.Approved || paymentInfo.Status == PaymentStatusV2.ApprovedAfterCancel)
            {

                 _payToReplayBought = true;
                if (_closePopupCts != null)
                {
                    _closePopupCts.Cancel();
                    _closePopupCts = null;
                }

                // On approval the status is processed on the parent screen, while the other branch
                // processes it on the popup.
                await ProcessPaymentStatus(Parent.Screen, paymentInfo, false);

                var args = new CloseRequestEventArgs(false);
                // Only this close request carries the stored start parameters.
                args.StartParams = _startParams;
                CloseRequest.Invoke(this, args);
                Log.Debug("BuyReplayBonusGame flow ended successfully.");
                // The cost goes through Math.Round's default round-half-to-even rule, so 2.5
                // becomes 2 and 3.5 becomes 4.
                Analytics.Instance.BuyReplayBonusGameOk(paymentInfo.ProductCost, (int)Math.Round(_payToReplayCurrencyInfo.cost));
            }
            else
            {
                if (paymentInfo.Status == PaymentStatusV2.Cancelled)
                {
                    Log.Debug("BuyReplayBonusGame user canceled.");
                    Analytics.Instance.BuyReplayBonusGameCanceled();
                }
                else
                {
                    // Any status other than approved or cancelled is reported as failed, and an
                    // Error status also logs the full payment info.
                    Analytics.Instance.BuyReplayBonusGameFailed(paymentInfo.Error);
                    if (paymentInfo.Status == PaymentStatusV2.Error)
                    {
                        Analytics.Instance.PaymentError(paymentInfo.ToString());
                    }
                }

                await ProcessPaymentStatus(_popup, paymentInfo, false);
                CloseAndPointChanged();
            }
        }

       

        /// <summary>
        /// Null until payment initialization has created the popup.
        /// </summary>
        public override IViewContext Screen { get { return _popup; } }

        protected override void OnUnload()
        {
            if (_closePopupCts != null) _closePopupCts.Cancel();
        }
    }

    public class PayToReplaySubStageResult : BuyProductStageResultBase
    {
        /// <summary>
        /// Argument order is isError first, then succeed, so the initialization failure passes
        /// (true, false).
        /// </summary>
        public PayToReplaySubStageResult(bool isError, bool succeed)
        {
            Succeed = succeed;
            IsError = isError;
        }

        public bool Succeed { get; private set; }

        public bool IsError { get; private set; }
    }
}
