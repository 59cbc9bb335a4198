using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Slots.Common.Payments;

namespace Slots.Android.Payments
{
	/// <summary>
	/// Adapts Google Play billing to the shared purchase service interface. Each call delegates to
	/// the IPlayBillingService and writes the outcome into the PaymentInfo passed in. Purchase
	/// fills the purchase data, signature, status and store price on success, or an error code and
	/// description otherwise. GetVerificationData returns the stored data and signature for
	/// verification. Consume uses them to consume the purchase and falls back to a lookup by
	/// product name when they are absent.
	/// </summary>
	public class GooglePurchaseService : IPurchaseService
	{
		private static readonly XLog.Logger Log = XLog.LogManager.Default.GetLogger(typeof (GooglePurchaseService).Name);

		private readonly IPlayBillingService _playBillingService;
		private bool _initialized;
		private readonly object _lockObject = new object();

		public GooglePurchaseService(IPlayBillingService playBillingService)
		{
			_playBillingService = playBillingService;
		}

		/// <summary>
		/// The check is repeated inside the lock so that only one caller runs the billing
		/// initialization. Once it is true it stays true, while a false result lets later calls try
		/// again.
		/// </summary>
		public bool Initialize()
		{
			if (!_initialized)
			{
				lock (_lockObject)
				{
					if (!_initialized)
					{
						_initialized = _playBillingService.Initialize();
					}
				}
			}

			return _initialized;
		}

		/// <summary>
		/// Reads the billing service's own flag, not the cached result of Initialize, so the two
		/// can differ.
		/// </summary>
		public bool IsInitialized()
		{
			return _playBillingService.Initialized;
		}

		/// <summary>
		/// Any purchase found for the product name counts as already purchased.
		/// </summary>
		public async Task<bool> IsPurchased(PaymentInfo paymentInfo)
		{
			var purchase = await _playBillingService.FindPurchase(paymentInfo.ProductName);
			if (purchase != null)
			{
				Log.Warn(string.Format("Already purchased. {0}", purchase));
				return true;
			}

			return false;
		}

		public async Task Purchase(PaymentInfo paymentInfo)
		{
			// When billing is unavailable the method records ServiceUnavailable and returns
			// without contacting the store, leaving Status unchanged.
			if (!_playBillingService.Available)
			{
				Log.Warn(string.Format("Purchase failed, billing is unavailable: product '{0}', transactionId = {1}.",
					paymentInfo.ProductName, paymentInfo.TransactionId));
				paymentInfo.Error = PaymentError.ServiceUnavailable;
				return;
			}

			// The transaction ID is passed as an invariant-culture string; Consume later logs the
			// purchase's DeveloperPayload in that transactionId slot.
			var response = await _playBillingService.PurchaseProduct(paymentInfo.ProductName, paymentInfo.TransactionId.ToString(CultureInfo.InvariantCulture));

			// Success needs both an Ok code and no exception.
			if (response.ResponseCode == ResponseCode.Ok && response.Exception == null)
			{
				paymentInfo.PurchaseData = response.Purchase.PurchaseData;
				paymentInfo.PurchaseSignature = response.Purchase.Signature;
				paymentInfo.Status = PaymentStatusV2.Purchased;

				paymentInfo.ProductCostInStore = _playBillingService.GetPriceInStore(paymentInfo.ProductName);
			}
			else if (response.ResponseCode == ResponseCode.ItemAlreadyOwned)
			{
				Log.Warn(string.Format("Purchase failed, product is already owned: product '{0}', transactionId = {1}.",
					paymentInfo.ProductName, paymentInfo.TransactionId));
				paymentInfo.Error = PaymentError.ProductAlreadyOwned;
			}
			else if (response.ResponseCode == ResponseCode.UserCancelled)
			{
				// A cancellation sets only the status and records no error.
				paymentInfo.Status = PaymentStatusV2.Cancelled;
			}
			else
			{
				Log.Error(string.Format("Purchase failed: product '{0}', transactionId = {1}. ResponseCode = {2}, Exception = {3}",
					paymentInfo.ProductName, paymentInfo.TransactionId, response.ResponseCode, response.Exception));
				paymentInfo.Error = PaymentError.Other;
				// For example, the description could read "ResponseCode = X, Exception =
				// System.IO.IOException: message".
				paymentInfo.ErrorDescription = string.Format("ResponseCode = {0}", response.ResponseCode);
				if (response.Exception != null)
				{
					paymentInfo.ErrorDescription += string.Format(", Exception = {0}: {1}", response.Exception.GetType().FullName, response.Exception.Message);
				}
			}
		}

		public KeyValuePair<string, string>[] GetVerificationData(PaymentInfo paymentInfo)
		{
			// The data and signature are null or empty unless Purchase succeeded earlier on this
			// PaymentInfo.
			var result = new[]
			{
				new KeyValuePair<string, string>("signed_data", paymentInfo.PurchaseData),
				new KeyValuePair<string, string>("signature", paymentInfo.PurchaseSignature),
				new KeyValuePair<string, string>("transaction_id", paymentInfo.TransactionId.ToString(CultureInfo.InvariantCulture))
			};

			return result;
		}

		public async Task<bool> Consume(PaymentInfo paymentInfo)
		{
			Purchase purchase;

			// The purchase is rebuilt locally as type "inapp" only when both the data and the
			// signature are non-empty; otherwise it is looked up by product name.
			if (!string.IsNullOrEmpty(paymentInfo.PurchaseData) && !string.IsNullOrEmpty(paymentInfo.PurchaseSignature))
			{
				purchase = new Purchase("inapp", paymentInfo.PurchaseData, paymentInfo.PurchaseSignature);
			}
			else
			{
				purchase = await _playBillingService.FindPurchase(paymentInfo.ProductName);
				if (purchase == null)
				{
					Log.Warn(string.Format("Product consumption failed: purchase for product '{0}' was not found.", paymentInfo.ProductName));
					return false;
				}
			}

			var responseCode = await _playBillingService.ConsumePurchase(purchase);

			if (responseCode == ResponseCode.Ok)
			{
				// Product successfully consumed.
				return true;
			}

			Log.Error(string.Format("Product consumption failed: product '{0}', transactionId = {1}. ResponseCode = {2}.",
				purchase.ProductId, purchase.DeveloperPayload, responseCode));

			// Something went wrong.
			return false;
		}

		/// <summary>
		/// Delegates the refresh to the billing service.
		/// </summary>
		public async Task UpdateCache()
		{
			await _playBillingService.UpdateCache();
		}
	}
}
