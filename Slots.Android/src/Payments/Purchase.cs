using Newtonsoft.Json.Linq;

namespace Slots.Android.Payments
{
	/// <summary>
	/// A purchase as Google Play signs it: its JSON data (product, developer payload, token...) and
	/// the signature over that data.
	/// </summary>
	public class Purchase
	{
		public Purchase(string itemType, string purchaseData, string signature)
		{
			ItemType = itemType;
			PurchaseData = purchaseData;
			Signature = signature;
			var json = JObject.Parse(purchaseData);
			ProductId = (string)json["productId"];
			DeveloperPayload = (string)json["developerPayload"];
		}

		public string ItemType { get; private set; }

		public string ProductId { get; private set; }

		public string DeveloperPayload { get; private set; }

		public string PurchaseData { get; private set; }

		public string Signature { get; private set; }

		public override string ToString()
		{
			return "Purchase(" + ItemType + "): " + PurchaseData;
		}
	}
}
