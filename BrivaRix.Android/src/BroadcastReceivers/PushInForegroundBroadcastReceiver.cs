/*
 * Catches the push-message broadcast that GCMIntentService sends as an ordered broadcast and
 * requests an inbox refresh through the event aggregator. It then aborts the broadcast, so
 * receivers ordered after this one never see it.
 */
using System.Diagnostics.CodeAnalysis;
using Android.Content;
using Slots.Android.Notifications;
using Slots.Common;
using Slots.Common.Events;

namespace BrivaRix.Android.BroadcastReceivers
{
    public class PushInForegroundBroadcastReceiver : BroadcastReceiver
    {
        private readonly IEventAggregator _eventAggregator;

        public PushInForegroundBroadcastReceiver(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        [SuppressMessage("Android.Lint.AndroidLintGooglelogconditional", "AndroidLintGooglelogconditional", Justification = "Android managed code")]
        public override void OnReceive(Context context, Intent intent)
        {
            if (intent.Action != NotificationConstants.GetIntentPushMessage(context))
            {
                return;
            }

            // The finally block aborts the broadcast even if publishing throws, and a null
            // aggregator still leads to the abort, so delivery stops in every case that passes the
            // action check.
            try
            {
                // Refresh Inbox
                if (_eventAggregator != null)
                {
                    _eventAggregator.SendMessageAsync<InboxRefreshEvent>();
                }
            }
            finally
            {
                // To prevent 'default' launcher behavior and invocation of a second instance of MainActivity
                InvokeAbortBroadcast();
            }
        }
    }
}
