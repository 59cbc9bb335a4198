/*
 * Turns Android's connectivity-change broadcast into a ConnectionTypeChangedEvent on the injected
 * event aggregator. Only ConnectivityManager.ConnectivityAction is handled, and the intent extras
 * are not read, so subscribers have to query the current connection themselves. Nothing is sent
 * when no aggregator was supplied.
 */
using System.Diagnostics.CodeAnalysis;
using Android.Content;
using Android.Net;
using Slots.Android.Notifications;
using Slots.Common;
using Slots.Common.Events;

namespace BrivaRix.Android.BroadcastReceivers
{
    public class NetworkConnectionTypeBroadcastReceiver : BroadcastReceiver
    {
        private readonly IEventAggregator _eventAggregator;

        public NetworkConnectionTypeBroadcastReceiver(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        [SuppressMessage("Android.Lint.AndroidLintGooglelogconditional", "AndroidLintGooglelogconditional", Justification = "Android managed code")]
        public override void OnReceive(Context context, Intent intent)
        {
            if (intent.Action != ConnectivityManager.ConnectivityAction)
            {
                return;
            }

            if (_eventAggregator != null)
            {
                _eventAggregator.SendMessageAsync<ConnectionTypeChangedEvent>();
            }
        }
    }
}
