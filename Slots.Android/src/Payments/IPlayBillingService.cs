using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Slots.Common.Payments;

namespace Slots.Android.Payments
{
	/// <summary>
	/// Google Play's in-app billing: buys and consumes products, finds owned ones and knows their
	/// store prices. A purchase flow ends in the activity's result, handed to HandleActivityResult.
	/// </summary>
	public interface IPlayBillingService
	{
		bool Initialized { get; }

		bool Available { get; }

		bool Initialize();

		Task<PurchaseResponse> PurchaseProduct(string productId, string developerPayload);

		Task<Purchase> FindPurchase(string productId);

		Task<ResponseCode> ConsumePurchase(Purchase purchase);

		string GetPriceInStore(string productId);

		Task UpdateCache();

		/// <summary>
		/// False when the result is not of a purchase this service started.
		/// </summary>
		bool HandleActivityResult(int requestCode, Result resultCode, Intent data);
	}
}
