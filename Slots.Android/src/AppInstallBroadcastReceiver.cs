using Android.App;
using Android.Content;
using Slots.Android.GoogleAdWords;

namespace Slots.Android
{
	/// <summary>
	/// Receives the Play Store install-referrer broadcast. It is exported so the store can deliver
	/// it, and each intent goes to a new GoogleAdWordsReceiver.
	/// </summary>
	[BroadcastReceiver(Enabled = true, Exported = true)]
	[IntentFilter(new[] {"com.android.vending.INSTALL_REFERRER"})]
	public class AppInstallBroadcastReceiver : BroadcastReceiver
	{
		public override void OnReceive(Context context, Intent intent)
		{
			new GoogleAdWordsReceiver().OnReceive(context, intent);
		}
	}
}
