/*
 * Relays GCM registration to the event system. GCMIntentService.RegisterOnSite broadcasts the
 * push-registered action with the registration id, and this receiver republishes it as a
 * RemoteNotificationsRegisteredEvent, which AndroidGalmeriaService handles to finish
 * initialization.
 */
using System.Diagnostics.CodeAnalysis;
using Android.Content;
using Slots.Android.Notifications;
using Slots.Common;
using Slots.Common.Events;

namespace BrivaRix.Android.BroadcastReceivers
{
    /// <summary>
    /// Converts the registration broadcast into RemoteNotificationsRegisteredEvent. A missing token
    /// yields a null token, which the Galmeria service treats as failure.
    /// </summary>
    public class PushRegisteredBroadcastReceiver : BroadcastReceiver
    {
        private readonly IEventAggregator _eventAggregator;

        public PushRegisteredBroadcastReceiver(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        [SuppressMessage("Android.Lint.AndroidLintGooglelogconditional", "AndroidLintGooglelogconditional", Justification = "Android managed code")]
        public override void OnReceive(Context context, Intent intent)
        {
            if (intent.Action != NotificationConstants.GetIntentPushRegistered(context))
            {
                return;
            }

            // The key must match the extra name that GCMIntentService.RegisterOnSite writes;
            // Android returns null when the extra is absent.
            var token = intent.GetStringExtra("DEVICE_TOKEN");

            if (_eventAggregator != null)
            {
                _eventAggregator.SendMessageAsync(new RemoteNotificationsRegisteredEvent(token));
            }
        }
    }
}
