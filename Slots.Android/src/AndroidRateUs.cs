using Android.Content;
using Android.Net;
using Slots.Common;

namespace Slots.Android
{
	/// <summary>
	/// Opens the app's store listing. Subclasses supply a link template whose {0} is replaced with
	/// the package name, and the result is launched as a view intent.
	/// </summary>
	public abstract class AndroidRateUs : IApplicationMarketplace
	{
		private readonly Context _context;
		public abstract string MarketLinkTemplate { get; }

		protected AndroidRateUs(Context ctx)
		{
			_context = ctx;
		}

		public void OpenRatePage()
		{
			string url = string.Format(MarketLinkTemplate, _context.ApplicationInfo.PackageName);
			var intent = new Intent(Intent.ActionView, Uri.Parse(url));
			_context.StartActivity(intent);
		}

		/// <summary>
		/// Updating uses the same store page as rating.
		/// </summary>
		public void OpenUpdatePage()
		{
			OpenRatePage();
		}
	}
}
