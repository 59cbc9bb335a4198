using Android.Content;
using Android.Net;

namespace Slots.Android
{
	public class AndroidGoogleRateUs : AndroidRateUs
	{
		public AndroidGoogleRateUs(Context ctx)
			: base(ctx)
		{
		}

		public override string MarketLinkTemplate
		{
			// {0} receives the application's package name, filled in by
			// AndroidRateUs.OpenRatePage.
			get { return "market://details?id={0}"; }
		}
	}
}
