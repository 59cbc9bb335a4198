/*
 * Process-wide holder for the advertising ID and the limit-tracking flag. Initialize resets the ID
 * to null and looks both values up on a background task. Readers see null until the lookup ends,
 * then the found values, or an empty ID if the lookup throws.
 */
using System;
using Android.Content;
using Android.Gms.Ads.Identifier;
using System.Threading.Tasks;

namespace BrivaRix.Android
{
	public class GPService
	{
		private string _advertisingId = null;
		private bool _isLimitAdTrackingEnabled = false;
		private Context _context;

		/// <summary>
		/// Lazy&lt;T&gt; builds the one instance on first access and, in its default mode, builds
		/// it only once even across threads.
		/// </summary>
		private static Lazy<GPService> _instance = new Lazy<GPService>(() => new GPService());
		public static GPService Instance => _instance.Value;

		private GPService()
		{
		}

		public void Initialize(Context ctx)
		{
			_context = ctx.ApplicationContext;
			_advertisingId = null;
			if(_context == null)
			{
				return;
			}

			// Start a background thread to safetly call Google GMS services.
			// The thread will terminate after the call is completed.
			Task.Run(async () =>
			{
				var context = _context;
				try
				{
					UpdateAdvertisingId(context);
				}
				catch (Exception)
				{
				}
			});
		}

		public string AdvertisingId => _advertisingId;


		public bool IsLimitAdTrackingEnabled()
		{
			return _isLimitAdTrackingEnabled;
		}

		private void UpdateAdvertisingId(Context context)
		{
			try
			{
                AdvertisingIdClient.Info idInfo = AdvertisingIdClient.GetAdvertisingIdInfo(_context);
                _advertisingId = idInfo.Id;
                _isLimitAdTrackingEnabled = idInfo.IsLimitAdTrackingEnabled;
            }
			catch (Exception)
			{
				_advertisingId = ""; //GP Service not available
			}            
		}
	}
}
