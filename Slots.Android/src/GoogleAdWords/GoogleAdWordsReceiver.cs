using Android.Content;
using Com.Google.Ads.Conversiontracking;
using Slots.Common.Analytics.EventStreaming;
using Slots.Common.Events;

namespace Slots.Android.GoogleAdWords
{
	/// <summary>
	/// Install-referrer handling: posts a GclidEvent when the referrer contains gclid, and in every
	/// case then passes the intent to the base install receiver.
	/// </summary>
	internal class GoogleAdWordsReceiver : InstallReceiver
	{
		public override void OnReceive(Context context, Intent intent)
		{
			string referrer = intent.GetStringExtra("referrer");
			string product = intent.GetStringExtra("product");

			// A missing or empty referrer, or one without the gclid substring, posts no event.
			if (!string.IsNullOrEmpty(referrer) && referrer.Contains("gclid"))
			{
				EventStream.PostEvent(new GclidEvent(referrer, product, false));
			}
			base.OnReceive(context, intent);
		}
	}
}
