using Android.Content;
using Android.Net;

namespace Slots.Android
{
	public class AndroidAmazonRateUs : AndroidRateUs
	{
		public AndroidAmazonRateUs(Context ctx)
			: base(ctx)
		{
		}

		public override string MarketLinkTemplate
		{
			// {0} receives the application's package name, filled in by
			// AndroidRateUs.OpenRatePage.
			get { return "amzn://apps/android?p={0}"; }
		}
	}
}
