// A plain stand-in of Google Play's in-app billing (no Play store runs here): it connects and knows
// no store prices; every purchase is answered unpaid, as when the buyer backs out of the store's
// payment screen, unless a test's own call sets Pays: a purchase is then paid (unsigned: there is
// no Play key here) and owned until it is consumed.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Newtonsoft.Json.Linq;
using Slots.Common.Payments;

namespace Slots.Android.Payments
{
	public class PlayBillingService : IPlayBillingService
	{
		private static readonly XLog.Logger Log = XLog.LogManager.Default.GetLogger(typeof (PlayBillingService).Name);

		private readonly Activity _activity;
		private readonly string _publicKey;
		private readonly Dictionary<string, Purchase> _owned = new Dictionary<string, Purchase>();

		public PlayBillingService(Activity activity, string publicKey)
		{
			_activity = activity;
			_publicKey = publicKey;
		}

		public bool Initialized { get; private set; }

		/// <summary>
		/// Off: purchases are answered unpaid. Only a test sets it.
		/// </summary>
		public bool Pays { get; set; }

		public bool Available
		{
			get { return Initialized; }
		}

		public bool Initialize()
		{
			Initialized = true;
			return true;
		}

		public Task<PurchaseResponse> PurchaseProduct(string productId, string developerPayload)
		{
			if (Pays)
			{
				var data = new JObject { { "productId", productId }, { "developerPayload", developerPayload }, { "purchaseToken", Guid.NewGuid().ToString("N") } };
				var purchase = new Purchase("inapp", data.ToString(Newtonsoft.Json.Formatting.None), string.Empty);
				_owned[productId] = purchase;
				return Task.FromResult(new PurchaseResponse(ResponseCode.Ok, purchase, null));
			}
			Log.Info(string.Format("No Play store here: purchase of '{0}' (payload {1}) answered unpaid.", productId, developerPayload));
			return Task.FromResult(new PurchaseResponse(ResponseCode.UserCancelled, null, null));
		}

		public Task<Purchase> FindPurchase(string productId)
		{
			Purchase purchase;
			_owned.TryGetValue(productId, out purchase);
			return Task.FromResult(purchase);
		}

		public Task<ResponseCode> ConsumePurchase(Purchase purchase)
		{
			return Task.FromResult(_owned.Remove(purchase.ProductId) ? ResponseCode.Ok : ResponseCode.ItemNotOwned);
		}

		public string GetPriceInStore(string productId)
		{
			return null;
		}

		public Task UpdateCache()
		{
			return Task.CompletedTask;
		}

		public bool HandleActivityResult(int requestCode, Result resultCode, Intent data)
		{
			return false;
		}
	}
}
