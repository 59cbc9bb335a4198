using System;
using Slots.Common.Payments;

namespace Slots.Android.Payments
{
	/// <summary>
	/// How a purchase flow ended: the store's response code, the purchase when one was made, or the
	/// exception that stopped it.
	/// </summary>
	public class PurchaseResponse
	{
		public PurchaseResponse(ResponseCode responseCode, Purchase purchase, Exception exception)
		{
			ResponseCode = responseCode;
			Purchase = purchase;
			Exception = exception;
		}

		public ResponseCode ResponseCode { get; private set; }

		public Purchase Purchase { get; private set; }

		public Exception Exception { get; private set; }
	}
}
