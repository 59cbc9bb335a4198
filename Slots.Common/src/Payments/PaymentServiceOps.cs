/*
 * Runs each purchase from the store to the game server. Buy checks that the store is ready and
 * that the product is not already held, then asks the store to purchase. A paid purchase is saved
 * to IPaymentStorage before Complete has the server validate it. Complete removes a validated
 * purchase from storage, consumes it in the store and refreshes the user info; a rejected one
 * stays stored with status Failed. Restore sends a user's stored purchases through the same
 * Complete step and announces each outcome. Purchased fires only for a buy that ends Completed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Slots.Common.Analytics.EventStreaming;
using Slots.Common.Authentication.SocialNetwork;
using Slots.Common.DeviceInfo;
using Slots.Common.Events;
using Slots.Common.Lobby;
using Slots.Common.Lobby.Model.Payments;
using XLog;

namespace Slots.Common.Payments
{
    /// <summary>
    /// Buys through the platform's store, then has the game server validate the purchase before it
    /// is consumed and counted as completed. A purchase paid but not yet validated is kept and
    /// restored later; one the server rejects is never completed.
    /// </summary>
    public class PaymentServiceOps : IPaymentService
    {
        private static readonly Logger Log = LogManager.Default.GetLogger(typeof(PaymentServiceOps).Name);

        /// <summary>
        /// Seeded from the UTC clock in ticks when the type loads. Buy takes ids with
        /// Interlocked.Increment, so concurrent buys in one process get distinct, rising ids.
        /// </summary>
        private static long _lastTransactionId = DateTime.UtcNow.Ticks;

        private readonly ILobbyService _lobbyService;
        private readonly IPurchaseValidator _purchaseValidator;
        private readonly IPaymentStorage _paymentStorage;
        private readonly IPurchaseService _purchaseService;
        private readonly IEventAggregator _eventAggregator;

        public PaymentServiceOps(ILobbyService lobbyService, IPurchaseValidator purchaseValidator, IPaymentStorage paymentStorage, IPurchaseService purchaseService,
            IEventAggregator eventAggregator, ISocialService socialService, IEventStreamWritersFactory esWritersFactory)
        {
            _lobbyService = lobbyService;
            _purchaseValidator = purchaseValidator;
            _paymentStorage = paymentStorage;
            _purchaseService = purchaseService;
            _eventAggregator = eventAggregator;
        }

        public event Action Purchased;

        public void Initialize()
        {
            _purchaseService.Initialize();
        }

        public bool IsInitialized()
        {
            return _purchaseService.IsInitialized();
        }

        public bool IsNeedRestore(long userDbId)
        {
            // True when storage holds at least one purchase for the user that is paid but not yet
            // validated.
            return _paymentStorage.GetPayments(userDbId).Count > 0;
        }

        /// <summary>
        /// Validates the kept purchases again; each is reported as restored or as failed.
        /// </summary>
        public async Task<IEnumerable<PaymentInfo>> Restore(long userDbId)
        {
            // An empty list sends no events and returns empty. A purchase the server rejects again
            // is not removed, so the next Restore retries it.
            var payments = _paymentStorage.GetPayments(userDbId);
            foreach (var paymentInfo in payments)
            {
                await Complete(paymentInfo);
                if (paymentInfo.Status == PaymentStatusV2.Completed)
                {
                    // The original CurrencyInfoBase is not kept, so the cost is rebuilt from the
                    // stored ProductCost.
                    _eventAggregator.SendMessageAsync(new PurchaseRestoredEvent(paymentInfo, new CurrencyInfoBase { cost = paymentInfo.ProductCost }));
                }
                else
                {
                    _eventAggregator.SendMessageAsync(new PurchaseRestoreFailedEvent(paymentInfo));
                }
            }
            // Returns the list read at the start with statuses updated in place, including entries
            // Complete removed from storage.
            return payments;
        }

        public Task<PaymentInfo> Buy(ProductType productType, CurrencyInfoBase cost, TransactionSource transactionSource, PaymentType paymentType,
            ClientType clientType, long userDbId, ulong? tranFunnelId)
        {
            if (cost == null)
            {
                // The payment page had no offer for it: nothing to buy.
                return Task.FromResult(new PaymentInfo { ProductType = productType, UserDbId = userDbId, Status = PaymentStatusV2.Failed, Error = PaymentError.InvalidCurrency });
            }
            // Example: Coins at cost 4.99 gives the product name coins_4.99. The invariant culture
            // keeps the decimal point a period on any device locale.
            var paymentInfo = new PaymentInfo
            {
                ProductType = productType,
                TransactionId = Interlocked.Increment(ref _lastTransactionId),
                ProductName = string.Format(CultureInfo.InvariantCulture, "{0}_{1}", productType, cost.cost).ToLowerInvariant(),
                UserDbId = userDbId,
                ProductCost = cost.cost,
            };
            Log.Info(string.Format("Buying {0} from {1} ({2}, {3})", paymentInfo.ProductName, transactionSource, paymentType, clientType));
            return Buy(paymentInfo, tranFunnelId);
        }

        /// <summary>
        /// Ends Completed, Cancelled, ALREADY_PURCHASED (the store holds the product; no error) or Failed
        /// (with the error); never Pending.
        /// </summary>
        public async Task<PaymentInfo> Buy(PaymentInfo paymentInfo, ulong? tranFunnelId)
        {
            // Resets any earlier outcome when a PaymentInfo is reused. Only the store's Purchase
            // call can move Status off Error here; if it does not, the buy ends Failed.
            paymentInfo.Status = PaymentStatusV2.Error;
            paymentInfo.Error = PaymentError.NoError;
            try
            {
                // Initialize is tried only when the store is not ready; if that also fails,
                // nothing is bought.
                if (!_purchaseService.IsInitialized() && !_purchaseService.Initialize())
                {
                    paymentInfo.Error = PaymentError.ServiceUnavailable;
                }
                else if (await _purchaseService.IsPurchased(paymentInfo))
                {
                    paymentInfo.Error = PaymentError.ProductAlreadyOwned;
                }
                else
                {
                    await _purchaseService.Purchase(paymentInfo);
                }
            }
            catch (Exception e)
            {
                Log.Error("The store failed", e);
                paymentInfo.Error = PaymentError.Other;
                paymentInfo.ErrorDescription = e.Message;
            }

            // Saved before validation so a paid purchase survives a rejection or an app exit and
            // can be restored. Exceptions from Complete are outside the try block and reach the
            // caller.
            if (paymentInfo.Status == PaymentStatusV2.Purchased)
            {
                // Paid: kept until the server has validated it, so it is not lost.
                _paymentStorage.Save(paymentInfo);
                await Complete(paymentInfo);
            }
            else if (paymentInfo.Error == PaymentError.ProductAlreadyOwned)
            {
                // Not a failure: BuyMachineSubStage counts it as bought, the others as not bought (no popup).
                paymentInfo.Status = PaymentStatusV2.ALREADY_PURCHASED;
                paymentInfo.Error = PaymentError.NoError;
            }
            else if (paymentInfo.Status != PaymentStatusV2.Cancelled)
            {
                paymentInfo.Status = PaymentStatusV2.Failed;
            }

            if (paymentInfo.Status == PaymentStatusV2.Completed)
            {
                // Copied to a local so a handler unsubscribing between the check and the call
                // cannot leave a null delegate.
                var purchased = Purchased;
                if (purchased != null)
                {
                    purchased();
                }
            }
            return paymentInfo;
        }

        private async Task Complete(PaymentInfo paymentInfo)
        {
            // On rejection the purchase is left in storage and not consumed, so Restore can try it
            // again.
            if (!await _purchaseValidator.Validate(paymentInfo, _purchaseService.GetVerificationData(paymentInfo)))
            {
                paymentInfo.Status = PaymentStatusV2.Failed;
                paymentInfo.Error = PaymentError.VerificationFailed;
                return;
            }

            // Removed before consuming, so a failed consume only logs and cannot make Restore
            // validate and credit the same purchase again.
            _paymentStorage.Remove(paymentInfo);
            if (!await _purchaseService.Consume(paymentInfo))
            {
                Log.Warn(string.Format("Purchase {0} was validated but not consumed", paymentInfo.TransactionId));
            }
            paymentInfo.Status = PaymentStatusV2.Completed;
            await _lobbyService.GetUserInfoAsync();
        }
    }
}
