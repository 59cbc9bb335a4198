using System.Collections.Generic;
using System.Text;

namespace Slots.Android.Payments.Amazon
{
	/// <summary>
	/// Defines purchase outcome and error enums and an abstract purchase record. Subclasses supply
	/// the key names that identify a purchase and a dictionary of its string values. IsSame
	/// compares two purchases on those keys only. ToString builds a log line that includes error
	/// details only when an error is set.
	/// </summary>
	public enum PurchaseStatus
	{
		UserCanceled,
		Purchased,
		Failed
	}

	public enum PurchaseError
	{
		None,
		ProductIsUnfulfilled,
		PaymentsRestricted,
		GooglePlayStoreOutdated,
		GooglePlayStoreError,
		AppStoreProductRequestError,
		AppStorePurchaseError,
		AppStorePurchaseUnknownError,
		AmazonStorePurchaseFailed,
		AmazonStorePurchaseInvalidSku,
		AmazonStorePurchaseNotSupported,
		CustomStoreError
	}

	public abstract class Purchase
	{
		public string ProductName;
		public PurchaseStatus Status;
		public PurchaseError Error;
		public string ErrorDescription;
		public string UserFriendlyError;

		public abstract string[] GetUniqueKeys();
		public abstract IDictionary<string, string> GetValues();

		/// <summary>
		/// Only this object's keys are checked. With keys {"orderId"}, both dictionaries need an
		/// orderId entry with equal strings; a key missing on either side gives false, and an empty
		/// key list gives true.
		/// </summary>
		public virtual bool IsSame(Purchase other)
		{
			if (other == null)
			{
				return false;
			}
			if (ReferenceEquals(this, other))
			{
				return true;
			}
			var keys = GetUniqueKeys();
			var values = GetValues();
			var otherValues = other.GetValues();
			for (var i = 0; i < keys.Length; i++)
			{
				var key = keys[i];
				if (!values.ContainsKey(key) || !otherValues.ContainsKey(key) || !string.Equals(values[key], otherValues[key]))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// The base version changes nothing.
		/// </summary>
		public virtual void Update(Purchase other)
		{
		}

		public override string ToString()
		{
			var sb = new StringBuilder();
			sb.AppendFormat("ProductName: {0}", ProductName);
			sb.AppendFormat(", PurchaseStatus: {0}", Status);
			if (Error != PurchaseError.None)
			{
				sb.AppendFormat(", Error: {0}", Error);
				// The description appears only when an error is set and the description is
				// non-empty.
				if (!string.IsNullOrEmpty(ErrorDescription))
				{
					sb.AppendFormat(", ErrorDescription: \"{0}\"", ErrorDescription);
				}
			}
			return sb.ToString();
		}
	}
}
