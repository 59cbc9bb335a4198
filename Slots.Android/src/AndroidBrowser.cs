/*
 * Opens any URI as a view intent from the stored context, so whichever installed app handles that
 * URI shows it.
 */
using Android.Content;
using Android.Net;
using Slots.Common;

namespace Slots.Android
{
	public class AndroidBrowser : IBrowser
	{
		private readonly Context _context;

		public AndroidBrowser(Context context)
		{
			_context = context;
		}

		public void BrowseUri(string uri)
		{
			var intent = new Intent(Intent.ActionView, Uri.Parse(uri));
			_context.StartActivity(intent);
		}
	}
}
