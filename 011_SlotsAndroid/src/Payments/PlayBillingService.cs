// A plain stand-in of Google Play's in-app billing (no Play store runs here): it connects, knows
// no store prices and owns nothing; every purchase is answered unpaid, as when the buyer backs out
// of the store's payment screen.
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Slots.Common.Payments;

namespace Slots.Android.Payments
{
	public class PlayBillingService : IPlayBillingService
	{
		private static readonly XLog.Logger Log = XLog.LogManager.Default.GetLogger(typeof (PlayBillingService).Name);

		private readonly Activity _activity;
		private readonly string _publicKey;

		public PlayBillingService(Activity activity, string publicKey)
		{
			_activity = activity;
			_publicKey = publicKey;
		}

		public bool Initialized { get; private set; }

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
			Log.Info(string.Format("No Play store here: purchase of '{0}' (payload {1}) answered unpaid.", productId, developerPayload));
			return Task.FromResult(new PurchaseResponse(ResponseCode.UserCancelled, null, null));
		}

		public Task<Purchase> FindPurchase(string productId)
		{
			return Task.FromResult<Purchase>(null);
		}

		public Task<ResponseCode> ConsumePurchase(Purchase purchase)
		{
			return Task.FromResult(ResponseCode.ItemNotOwned);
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
