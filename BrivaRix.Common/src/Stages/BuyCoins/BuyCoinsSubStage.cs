/*
 * Runs a coin purchase from a payment-page popup. On run, it fetches the IAP payment page under a
 * global overlay and builds either the new or the classic popup, depending on a feature flag and
 * on whether a new background URL exists, then shows it modally over the parent screen. If setup
 * fails, it shows an upgrade popup instead and completes with zero coins. A buy click starts
 * BuyCoins without awaiting it. A successful or pending purchase records the amount and cancels
 * the popup's close token, so OnRun resumes, awaits that purchase task and completes with the
 * recorded amount. OnRun, the click handlers and OnUnload all share _popup, _closePopupCts and
 * _buyCoinsTask.
 */
namespace BrivaRix.Common.Stages.BuyCoins
{
    using System;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using BrivaRix.Common.FeaturesChecker;
    using BrivaRix.Common.Managers.TotalRewardSocial;
    using BrivaRix.Common.Payment;
    using BrivaRix.Common.Screens;
    using BrivaRix.Common.Screens.Overlay;
    using BrivaRix.Common.Screens.Popups;

    using Evtero;

    using XLog;

    using Slots.Common;
    using Slots.Common.Analytics.EventStreaming;
    using Slots.Common.Authentication.SocialNetwork;
    using Slots.Common.Events;
    using Slots.Common.Helpers;
    using Slots.Common.Lobby.Model.Payments;
    using Slots.Common.Payments;

    using Analytics = Slots.Common.Analytics.Analytics;

    /// <summary>
    /// Result is reported through CompleteBuyProductStage exactly once per OnRun path, carrying the
    /// purchased coin amount.
    /// </summary>
    public sealed class BuyCoinsSubStage : BuyThroughPaymentPageSubStage<BuyCoinsStageParams, BuyCoinsSubStageResult>
    {
        /// <summary>
        /// Set by the buy click handler; OnRun awaits it after the modal ends, so a purchase still
        /// in flight is counted.
        /// </summary>
        private Task _buyCoinsTask;
        private readonly ITrsController _trsController;
        private readonly IPaymentFacade _paymentFacade;
        private readonly IEventAggregator _eventsAggregator;
        private readonly ILoadingOverlayManager _overlayManager;
        private readonly IFeaturesChecker _featuresChecker;

        private PaymentPage _paymentPage;
        /// <summary>
        /// Stays 0 unless a purchase returns Successful or Pending; becomes the result's Amount.
        /// </summary>
        private long _purchasedAmount;
        private IBuyCoinsPopup _popup;
        /// <summary>
        /// Exists only while the popup is shown; BuyCoins and OnUnload cancel it to end the
        /// ShowModal wait.
        /// </summary>
        private CancellationTokenSource _closePopupCts;
        /// <summary>
        /// Whether the popup background loaded; reported with the impression event.
        /// </summary>
        private bool _backgroundLoaded;

        /// <summary>
        /// Defaults to BuyCoins and is passed to every Buy call.
        /// </summary>
        public TransactionSource TransactionSource { get; set; }

        public BuyCoinsSubStage(
            ITrsController trsController,
            IScreenFactory screenFactory,

            IPaymentFacade paymentFacade,
            IGameSession gameSession,
            ApplicationEventsAggregator applicationEventsAggregator,
            IEventAggregator eventsAggregator,
            ISocialService socialService,
            IFeaturesChecker featuresChecker,
            ILoadingOverlayManager overlayManager,
            IEventStreamWritersFactory esWritersFactory) :
            base(screenFactory, gameSession, applicationEventsAggregator, socialService, esWritersFactory)
        {
            this._trsController = trsController;
            this._paymentFacade = paymentFacade;
            this._eventsAggregator = eventsAggregator;
            this._overlayManager = overlayManager;
            this._featuresChecker = featuresChecker;

            this.TransactionSource = TransactionSource.BuyCoins;
        }

        protected override void OnLoad()
        {
            base.OnLoad();
            this.SetTranFunnelId(this.Parameters.TranFunnelId);
        }

        protected override async void OnRun()
        {
            Analytics.Instance.BuyCoinsOpened();

            try
            {
                var initializationFailed = await this.InitializePaymentServiceBase();
                if (initializationFailed)
                {
                    // Setup failed, so the impression is logged with backgroundLoaded forced to
                    // false.
                    this.EventStreamPaymentsWriter.PostPaymentPageImpressionEvent(
                            paymentPage: this._paymentPage,
                            isNewPaymentPage: this._featuresChecker.IsEnabled(FeatureType.NewPaymentPage),
                            backgroundLoaded: false);

                    // Shown with a default token, so stage cancellation does not cut this notice
                    // short; it is skipped when there is no parent screen.
                    var popup = await this.ScreenFactory.PPUpgradedPopup().WithCancellation(this.CancellationToken);
                    var parentScreen = this.Parent.Screen;
                    if (parentScreen != null)
                    {
                        await parentScreen.ShowModal(popup, default(CancellationToken), 0.85f);
                    }

                    // Returning here means no handlers were attached and no purchase task can
                    // exist.
                    this.CompleteBuyProductStage(new BuyCoinsSubStageResult { Amount = 0 });
                    return;
                }

                // Handlers are attached only after a successful setup, when _popup is known to be
                // set.
                this._popup.Close += this.OnPopupCloseClicked;
                this._popup.BuyCoinsClicked += this.OnBuyCoinsClicked;

                try
                {
                    // A fresh token for each showing; a purchase that succeeds or is pending
                    // cancels it to close the modal.
                    this._closePopupCts = new CancellationTokenSource();
                    var parent = this.Parent.Screen;
                    if (parent != null)
                    {
                        this.EventStreamPaymentsWriter.PostPaymentPageImpressionEvent(
                            // should not be null once we have successfully init our payment service.
                            paymentPage: this._paymentPage, isNewPaymentPage: this._featuresChecker.IsEnabled(FeatureType.NewPaymentPage), backgroundLoaded: this._backgroundLoaded);
                        await parent.ShowModal(this._popup, this._closePopupCts.Token, 0.85f);
                    }
                }
                finally
                {
                    // Cleared before unsubscribing, so a purchase finishing later does not cancel
                    // a modal that is already gone.
                    this._closePopupCts = null;
                    this._popup.Close -= this.OnPopupCloseClicked;
                    this._popup.BuyCoinsClicked -= this.OnBuyCoinsClicked;
                }
            }
            catch (OperationCanceledException)
            {
            }

            // Reached after a normal close or a swallowed cancellation; awaiting here keeps
            // _purchasedAmount from being read before BuyCoins sets it.
            if (this._buyCoinsTask != null)
            {
                await this._buyCoinsTask;
                this._buyCoinsTask = null;
            }

            // For example, buying a 5000-coin pack gives Amount 5000, and closing without buying
            // gives 0.
            this.CompleteBuyProductStage(new BuyCoinsSubStageResult { Amount = this._purchasedAmount });
        }

        /// <summary>
        /// Returns true when setup failed and false once _popup is ready; cancellation is rethrown
        /// rather than reported as failure.
        /// </summary>
        protected override async Task<bool> InitializePaymentServiceAbstract()
        {
            // The overlay stays up for the whole setup and is disposed on every return or throw.
            using (this._overlayManager.ShowGlobalOverlay())
            {
                this._paymentPage = await this._paymentFacade.GetPaymentPage(PaymentType.IAP, this.Parent.Screen, this.CancellationToken, true);

                var currencyInfos = this._paymentPage.GetCurrencyInfos<CoinsCurrencyInfo>();
                // A single invalid currency entry fails setup; an empty list passes, because Any
                // is then false.
                if (currencyInfos.Any(currencyInfo => currencyInfo.IsValid == false))
                {
                    return true;
                }

                // Feature statuses must be loaded before the IsEnabled checks below pick the popup
                // type.
                await this._featuresChecker.LoadFeatureStatuses();

                // The new popup needs both the flag and a non-null NewBackgroundUrl; otherwise the
                // classic popup is used.
                if (this._featuresChecker.IsEnabled(FeatureType.NewPaymentPage)
                    && this._paymentPage.NewBackgroundUrl != null)
                {
                    NewBuyCoinsPopup popup = await this.ScreenFactory.NewBuyCoinsPopup(this._trsController, currencyInfos, this.GameSession.UserLevel.level, this._paymentPage.trsMultiplier, this._featuresChecker.IsEnabled(FeatureType.MiniGameAfterPurchase), this._featuresChecker.IsEnabled(FeatureType.TrsRebranding)).WithCancellation(this.CancellationToken);
                    try
                    {
                        // Any failure other than cancellation is logged and turned into a setup
                        // failure, leaving _popup unset.
                        this._backgroundLoaded = await popup.LoadBackground(this._paymentPage.NewBackgroundUrl);
                    }
                    catch (OperationCanceledException)
                    {
                        throw;
                    }
                    catch (Exception e)
                    {
                        Log.Error("Failed to initialize NewBuyCoinsPopup", e);
                        return true;
                    }

                    // Assigned only after the background load, so Screen exposes no half-built
                    // popup.
                    this._popup = popup;
                }
                else
                {
                    BuyCoinsPopup popup = await this.ScreenFactory.BuyCoinsPopup(this._trsController, currencyInfos, this.GameSession.UserLevel.level, this._paymentPage.trsMultiplier, this._featuresChecker.IsEnabled(FeatureType.MiniGameAfterPurchase)).WithCancellation(this.CancellationToken);
                    try
                    {
                        // The classic popup also needs the radio button image and an initial
                        // selection.
                        this._backgroundLoaded = await popup.LoadBackground(this._paymentPage.BackgroundUrl);
                        await popup.LoadRadioButton(this._paymentPage.RadioUrl);

                        // FindIndex returns -1 when no entry is marked default, so the popup keeps
                        // its own selection; a default at index 2 selects 2.
                        var defaultCurrencyIndex = currencyInfos.FindIndex(curInfo => curInfo.isDefault);
                        if (defaultCurrencyIndex >= 0)
                        {
                            popup.SetSelectedCurrency(defaultCurrencyIndex);
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        throw;
                    }
                    catch (Exception e)
                    {
                        Log.Error("Failed to initialize BuyCoinsPopup", e);
                        return true;
                    }

                    this._popup = popup;
                }
            }

            // Reached only after one of the branches assigned _popup.
            return false;
        }

        private void OnPopupCloseClicked(bool obj)
        {
            // A close click is logged as a user action with no selected cost and no purchase.
            this.EventStreamPaymentsWriter.PostPaymentPageUserActionEvent(
                    // should not be null once we have successfully init our payment service.
                    paymentPage: this._paymentPage,
                    selectedCost: null,
                    isNewPaymentPage: this._featuresChecker.IsEnabled(FeatureType.NewPaymentPage),
                    hasPurchased: false);
        }

        private void OnBuyCoinsClicked(CoinsCurrencyInfo cost)
        {
            // hasPurchased is true here because the user chose a pack; the payment result is not
            // known yet.
            this.EventStreamPaymentsWriter.PostPaymentPageUserActionEvent(
                // should not be null once we have successfully init our payment service.
                paymentPage: this._paymentPage,
                selectedCost: cost,
                isNewPaymentPage: this._featuresChecker.IsEnabled(FeatureType.NewPaymentPage),
                hasPurchased: true);

            // Not awaited here; OnRun awaits the stored task after the modal ends.
            this._buyCoinsTask = this.BuyCoins(cost);
        }

        private async Task BuyCoins(CoinsCurrencyInfo currencyInfo)
        {
            Log.Debug("BuyCoins flow started.");
            Analytics.Instance.BuyCoins();

            PaymentInfo paymentInfo;
            // The overlay covers only the payment call, not the result popups shown afterwards.
            using (this._overlayManager.ShowGlobalOverlay())
            {
                paymentInfo = await this._paymentFacade.Buy(ProductType.Coins, currencyInfo, this.TransactionSource, PaymentType.IAP, this.EventStreamPaymentsWriter.TranFunnelId);
            }

            Log.Debug($"BuyCoins flow ended. PaymentStatus = {paymentInfo.Status}");
            // Pending is handled like success: the amount is recorded and the success popup is
            // shown.
            if (paymentInfo.Status == PaymentStatusV2.Successful || paymentInfo.Status == PaymentStatusV2.Pending)
            {
                this._purchasedAmount = (long)currencyInfo.quantityWithDiscount;

                // Ends the buy popup's modal so OnRun can resume; the token is null if the popup
                // already closed.
                if (this._closePopupCts != null)
                {
                    this._closePopupCts.Cancel();
                    this._closePopupCts = null;
                }

                var statusPoints = this._trsController.GetStatusPointsAmountForPurchase(currencyInfo.cost);

                // Processed against the parent screen because the buy popup is being closed.
                await this.ProcessPaymentStatus(this.Parent.Screen, paymentInfo, true);

                var popup = await this.ScreenFactory.PurchaseSuccessfullPopup();
                popup.Init(currencyInfo.quantityWithDiscount, statusPoints, PurchasePopupType.Coins);

                await this.Parent.Screen.ShowModal(popup, default(CancellationToken), 0.85f);
                // Sent without awaiting its completion.
                this._eventsAggregator.SendMessageAsync(new CoinsPurchasedEvent(paymentInfo.MGapInfo));

                Log.Debug($"BuyCoins flow ended successfully. Purchased {currencyInfo.quantityWithDiscount} coins");
                // Cost is rounded to an int for analytics; for example, 4.99 becomes 5.
                Analytics.Instance.BuyCoinsOk(paymentInfo.ProductCost, (int)Math.Round(currencyInfo.cost));
            }
            else
            {
                if (paymentInfo.Status == PaymentStatusV2.PurchaseCanceled)
                {
                    Analytics.Instance.BuyCoinsCanceled();
                }
                else
                {
                    // Every non-cancel failure is reported, and an Error status additionally logs
                    // the full payment info.
                    Analytics.Instance.BuyCoinsFailed(paymentInfo.Error);
                    if (paymentInfo.Status == PaymentStatusV2.Error)
                    {
                        Analytics.Instance.PaymentError(paymentInfo.ToString());
                    }
                }

                // Processed against the buy popup, which stays open so the user can retry.
                await this.ProcessPaymentStatus(this._popup, paymentInfo, false);
            }
        }

        /// <summary>
        /// Null until setup assigns a popup.
        /// </summary>
        public sealed override IViewContext Screen => this._popup;

        protected override void OnUnload()
        {
            // Cancels a modal that is still showing; null once the modal has ended.
            if (this._closePopupCts != null)
            {
                this._closePopupCts.Cancel();
            }
        }

        /// <summary>
        /// A logger named after the class, shared by every instance.
        /// </summary>
        private static readonly Logger Log = LogManager.Default.GetLogger(nameof(BuyCoinsSubStage));
    }
}
