/*
 * Turns the outcome of a store payment into the popups and app-wide side effects a buy stage
 * needs, and carries two flags from that work into the stage's result. Buy stages derive from
 * BuyProductSubStageBase, which builds one PurchaseFinalProcessor per stage and forwards payment
 * handling to it. The processor records whether the purchase was the user's first and whether
 * event handlers asked for the golden room. CompleteBuyProductStage copies both flags onto the
 * result just before completing the stage, so it has to run after ProcessPaymentStatus. Payment
 * event writers are created per funnel through SetTranFunnelId.
 */
using System;
using System.Threading.Tasks;

using Slots.Common;
using Slots.Common.Analytics.EventStreaming;
using Slots.Common.Analytics.EventStreaming.Payments;
using Slots.Common.Authentication.SocialNetwork;
using Slots.Common.Payments;

using BrivaRix.Common.Screens;
using BrivaRix.Common.Screens.Popups;

namespace BrivaRix.Common.Stages
{
    /// <summary>
    /// Result shared by the buy flows; both flags are filled in by CompleteBuyProductStage, not by
    /// the derived stages.
    /// </summary>
    public class BuyProductStageResultBase : StageResultBase
    {
        public Boolean IsFirstPurchase { get; set; }
        public Boolean GoldenRoomRequested { get; set; }
    }
    
    public abstract class BuyProductSubStageBase<TParams, TResult> : StageBase<TParams, TResult>
        where TParams : StageParamsBase
        where TResult : BuyProductStageResultBase
    {
        /// <summary>
        /// Created in the constructor and owned by this stage; its flags carry over between
        /// ProcessPaymentStatus calls for the life of the stage.
        /// </summary>
        private readonly PurchaseFinalProcessor _finalProccesor;
        private readonly IEventStreamWritersFactory _esWritersFactory;
        
        protected IGameSession GameSession { get; private set; }
        protected IScreenFactory ScreenFactory { get; private set; }

        /// <summary>
        /// payments event stream writer, should ONLY be used when submitting client purchase-process-related events.
        /// </summary>
        protected IEventStreamPaymentsWriter EventStreamPaymentsWriter { get; private set; }
        protected ApplicationEventsAggregator ApplicationEventsAggregator { get; private set; }

        /// <summary>
        /// Call this before attempting to submit client purchase process events.
        /// </summary>
        /// <param name="tranFunnelId">the server-generated tran funnel id.</param>
        public void SetTranFunnelId(UInt64? tranFunnelId)
        {
            // Until this runs, EventStreamPaymentsWriter stays null because the constructor never
            // assigns it; calling it again replaces the writer with one bound to the new funnel
            // id, which may itself be null.
            EventStreamPaymentsWriter = _esWritersFactory.CreatePaymentsWriter(tranFunnelId);
        }

        protected BuyProductSubStageBase(
            IScreenFactory screenFactory, 
            IGameSession gameSession, 
            ApplicationEventsAggregator applicationEventsAggregator, 
            ISocialService socialService,
            IEventStreamWritersFactory esWritersFactory)
        {
            ScreenFactory = screenFactory;
            GameSession = gameSession;
            // Built from the same screen factory, session and aggregator this stage exposes, so
            // popups and the paying-user flag go through the same objects.
            _finalProccesor = new PurchaseFinalProcessor(ScreenFactory, GameSession, applicationEventsAggregator, socialService);
            ApplicationEventsAggregator = applicationEventsAggregator;
            _esWritersFactory = esWritersFactory;
        }

        protected void CompleteBuyProductStage(TResult result)
        {
            // Flags are read at this moment, so a purchase processed after this call does not
            // reach the result.
            result.GoldenRoomRequested = _finalProccesor.GoldenRoomRequested;
            result.IsFirstPurchase = _finalProccesor.IsFirstPurchase;
            CompleteStage(result);
        }

        protected async Task ProcessPaymentStatus(IViewContext viewContext, PaymentInfo paymentInfo, Boolean doNotShowTransactionSuccess = false)
        {
            await _finalProccesor.ProcessPaymentStatus(viewContext, paymentInfo, doNotShowTransactionSuccess);
        }

        protected async Task ShowPurchaseSuccessfulPopup(IViewContext viewContext)
        {
            await _finalProccesor.ShowPurchaseSuccessfulPopup(viewContext);
        }
    }

    /// <summary>
    /// Reacts to a PaymentInfo with popups and session updates, and keeps two flags for the caller
    /// to read afterwards.
    /// </summary>
    public class PurchaseFinalProcessor
    {
        private Boolean _goldenRoomRequested;
        /// <summary>
        /// Only ever set to true, so once a first purchase is seen this instance keeps reporting
        /// it.
        /// </summary>
        private Boolean _isFirstPurchase;
        private readonly IScreenFactory _screenFactory;
        private readonly IGameSession _gameSession;
        private readonly ApplicationEventsAggregator _applicationEventsAggregator;
        private ISocialService _socialService;

        public PurchaseFinalProcessor(
            IScreenFactory screenFactory,
            IGameSession gameSession, 
            ApplicationEventsAggregator applicationEventsAggregator, 
            ISocialService socialService)
        {
            _screenFactory = screenFactory;
            _gameSession = gameSession;
            _applicationEventsAggregator = applicationEventsAggregator;
            _socialService = socialService;
        }

        public Boolean GoldenRoomRequested { get { return _goldenRoomRequested; } }

        public Boolean IsFirstPurchase { get { return _isFirstPurchase; } }

        public async Task ProcessPaymentStatus(IViewContext viewContext, PaymentInfo paymentInfo, Boolean doNotShowTransactionSuccess = false)
        {
            // Pending takes the same success path as Completed, including the success popup and
            // marking the user as paying.
            if (paymentInfo.Status == PaymentStatusV2.Completed ||
                paymentInfo.Status == PaymentStatusV2.Pending)
            {
                if (!doNotShowTransactionSuccess)
                {
                    await ShowPurchaseSuccessfulPopup(viewContext);
                }

                // The paying-user flag is read here before it is set below, so only a user who had
                // not paid before counts as a first purchase; swapping the two steps would leave
                // IsFirstPurchase always false.
                if (!_gameSession.SessionInfo.payingUser)
                {
                    _socialService.LogFBEvent("First Time InnerTabBuyCoins");
                    _isFirstPurchase = true;
                }

                // Other listeners react to the purchase and report back through flags; only the
                // GoldenRoomRequested bit is kept, and it is overwritten on each successful call.
                var eventResultFlags = await _applicationEventsAggregator.RaiseEvent(ApplicationEventType.PurchaseSuccessful);
                _goldenRoomRequested = eventResultFlags.HasFlag(EventResultFlags.GoldenRoomRequested);

                _gameSession.SessionInfo.payingUser = true;

                // Success never reaches the error switch, so paymentInfo.Error is ignored on this
                // path.
                return;
            }


            GenericPopup popupScreen;

            // Reached for any status other than Completed or Pending; from here only the error
            // code picks the popup.
            switch (paymentInfo.Error)
            {
                case PaymentError.InvalidCurrency:
                case PaymentError.AreNotLoaded:
                case PaymentError.InsufficientFunds:
                case PaymentError.ApiRequestException:
                case PaymentError.Generic:
                case PaymentError.Blocked:
                case PaymentError.MissingScreenOutcome:
                case PaymentError.ReplaceProduct:
                case PaymentError.Restored:
                case PaymentError.RestorePurchaseAlreadyOwned:
                case PaymentError.NothingToRestore:
                    popupScreen = await _screenFactory.PurchaseFailedPopup();
                    await viewContext.ShowModal(popupScreen);
                    break;
                case PaymentError.InProgress:
                case PaymentError.PaymentPending:
                    popupScreen = await _screenFactory.PurchaseInProgressPopup();
                    await viewContext.ShowModal(popupScreen);
                    break;
                case PaymentError.GooglePlayStoreOldVersion:
                    popupScreen = await _screenFactory.UpdateGooglePlayStorePopup();
                    await viewContext.ShowModal(popupScreen);
                    break;
                // A failed status carrying NoError shows nothing and returns normally.
                case PaymentError.NoError:
                    break;// NoError case whatever, so just break
                default:
                    // Any error value not listed here throws, so a new PaymentError member needs
                    // its own case.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Displays a message telling the user the item purchased.
        /// </summary>
        public async Task ShowPurchaseSuccessfulPopup(IViewContext viewContext)
        {
            var popupScreen = await _screenFactory.PurchaseSuccessfulPopup();
            await viewContext.ShowModal(popupScreen);
        }
    }
}
