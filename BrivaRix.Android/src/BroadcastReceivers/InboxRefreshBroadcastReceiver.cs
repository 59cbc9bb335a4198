/*
 * Listens for the app's inbox-refresh broadcast and republishes it as an InboxRefreshEvent through
 * the injected event aggregator. NotificationConstants builds the action name per context, and
 * intents with any other action are ignored. When no aggregator was supplied, the broadcast is
 * dropped.
 */
using System.Diagnostics.CodeAnalysis;
using Android.Content;
using Slots.Android.Notifications;
using Slots.Common;
using Slots.Common.Events;

namespace BrivaRix.Android.BroadcastReceivers
{
    public class InboxRefreshBroadcastReceiver : BroadcastReceiver
    {
        private readonly IEventAggregator _eventAggregator;

        public InboxRefreshBroadcastReceiver(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        [SuppressMessage("Android.Lint.AndroidLintGooglelogconditional", "AndroidLintGooglelogconditional", Justification = "Android managed code")]
        public override void OnReceive(Context context, Intent intent)
        {
            if (intent.Action != NotificationConstants.GetIntentRefreshInbox(context))
            {
                return;
            }

            if (_eventAggregator != null)
            {
                _eventAggregator.SendMessageAsync<InboxRefreshEvent>();
            }
        }
    }
}
