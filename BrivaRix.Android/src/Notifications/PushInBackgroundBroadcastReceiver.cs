/*
 * Shows a system notification for a push message broadcast that reaches this receiver, which
 * listens at priority 1 in the ordered broadcast. OnReceive checks the action and extras and stops
 * if the user has disabled notifications. It then builds an explicit intent for the configured
 * notification activity, carrying only the message id and the rich flag. SendNotification builds a
 * legacy Notification with a pending intent and a custom layout. It adds a raw sound and vibration
 * when the Galmeria preferences allow them, then posts the notification through
 * NotificationManager under the message id.
 */
using System;
using System.Globalization;
using Android.App;
using Android.Content;
using Android.Widget;
using Com.Galmeria;
using Com.Galmeria.Utils;
using Java.Lang;
using Slots.Android;
using Slots.Android.Notifications;
using Slots.Common.Config;
using Slots.Common.DeviceInfo;
using JavaSystem = Java.Lang.JavaSystem;
using JavaString = System.String;

using System.Diagnostics.CodeAnalysis;

namespace BrivaRix.Android.Notifications
{
    /// <summary>
    /// Receivers with a higher priority run first in an ordered broadcast and can abort it before
    /// it reaches this one.
    /// </summary>
    [BroadcastReceiver]
    [IntentFilter(new[] { "@PACKAGE_NAME@.intent.PUSH_RECEIVED" }, Priority = 1)]
    [SuppressMessage("Microsoft.Maintainability", "CA1053:StaticHolderTypesShouldNotHaveConstructors", Justification = "Android")]
    [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", Justification = "Android")]
    [SuppressMessage("Android.Lint.AndroidLintLogTagLength", "AndroidLintLogTagLength", Justification = "Android")]
    [SuppressMessage("Android.Lint.AndroidLintLogconditional", "AndroidLintLogconditional", Justification = "Android")]
    [SuppressMessage("Android.Lint.AndroidLintLogtagLength", "AndroidLintLogtagLength", Justification = "Android")]
    [SuppressMessage("Android.Lint.AndroidLintUseLogwithexception", "AndroidLintUseLogwithexception", Justification = "Android")]
    public class PushInBackgroundBroadcastReceiver : BroadcastReceiver
    {
        // Posts a system notification for a push that no foreground receiver aborted. Nothing is
        // shown when the user has disabled notifications.
        public override void OnReceive(Context context, Intent intent)
        {
            // Intents with any other action, or with no extras, are ignored, so the reads below
            // never run on missing extras.
            if (intent.Action != NotificationConstants.GetIntentPushMessage(context) || intent.Extras == null)
            {
                return;
            }

            // Settings are read again on each broadcast, so a change to the notifications setting
            // applies to the next push.
            var userSettings = new UserSettings(new SettingsStorage(context.ApplicationContext, "UserSettings"));

            if (!userSettings.NotificationsEnabled)
            {
                return;
            }

            // Generate or extract Message ID
            var messageId = intent.GetLongExtra("messageId", new Java.Util.Random().NextInt());
            // A missing flag counts as a plain, non-rich message.
            var isRich = intent.GetBooleanExtra("hasMessage", false);

            var title = intent.GetStringExtra("title");
            var description = intent.GetStringExtra("push_description");

            var alert = intent.GetStringExtra("alert");
            var sound = intent.GetStringExtra("sound");

            // Only the message id and the rich flag reach the activity; the title and text appear
            // only in the notification.
            var intentToSend = new Intent();
            var className = NotificationConstants.GetNotificationIntentClass(context);
            intentToSend.SetClassName(context, className);

            intentToSend.PutExtra("messageId", messageId);
            intentToSend.PutExtra("hasMessage", isRich);

            // NewTask lets the activity start from a pending intent outside an activity;
            // ReorderToFront brings an existing instance of it forward.
            intentToSend.SetFlags(ActivityFlags.NewTask | ActivityFlags.ReorderToFront);

            Utils.Log("GCM: got new message:" + messageId + ", message=" + alert);
            Utils.Log("GCM: notification class name:" + className);
            Utils.Log("GCM: has message ? " + isRich);

            // Argument order: alert is passed as tickerText and description as description.
            SendNotification(context, messageId, title, alert, description, sound, intentToSend);
        }

        [SuppressMessage("Microsoft.Security", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Android")]
        private void SendNotification(Context context, long id, JavaString title, JavaString tickerText, JavaString description, JavaString soundResource, Intent intent)
        {
            // The current time is the post time. It is also used as a unique action, so each
            // PendingIntent is distinct despite request code 0 and UpdateCurrent.
            var spot = JavaSystem.CurrentTimeMillis();
            // The ticker falls back to the description when there is no alert; with both missing
            // it is null.
            var tickerString = tickerText ?? description;

            intent.SetAction(spot.ToString(CultureInfo.InvariantCulture));
            // The activity can use this extra to tell that it was opened by tapping the
            // notification.
            intent.PutExtra("OPENED_FROM_NOTIFICATION", true);
            var contentIntent = PendingIntent.GetActivity(context, 0, intent, PendingIntentFlags.UpdateCurrent);
            var notification = new Notification(Resource.Drawable.PushNotificationIcon, tickerString, spot);
            // Sets the standard title and text along with the tap intent; the custom view assigned
            // below replaces how the content is drawn.
            notification.SetLatestEventInfo(context.ApplicationContext, title, description, contentIntent);

            // The notification is removed once the user taps it.
            notification.Flags |= NotificationFlags.AutoCancel;
            //// Layout
            var view = new RemoteViews(context.PackageName, Resource.Layout.CustomLayout);
            view.SetTextViewText(Resource.Id.customLayoutTitle, title);
            view.SetTextViewText(Resource.Id.customLayoutMessage, description);
            notification.ContentView = view;

            GalmeriaManager.GetSharedPreferences(context);
            if (GalmeriaManager.IsSoundEnabled && soundResource != null)
            {
                // Raw resource names are lowercase and have no extension, so "Win.MP3" becomes
                // "win".
                soundResource = soundResource.ToLowerInvariant();
                if (soundResource.Contains("."))
                {
                    // The cut is made at the last dot, so "a.b.ogg" becomes "a.b".
                    soundResource = soundResource.Substring(0, soundResource.LastIndexOf('.')).ToLowerInvariant();
                }

                // The URI names a raw resource in this app's own package.
                notification.Sound = global::Android.Net.Uri.Parse(string.Format("android.resource://{0}/raw/{1}", context.PackageName, soundResource));
            }

            if (GalmeriaManager.IsVibrateEnabled)
            {
                // Adds the default vibration to any defaults that are already set.
                notification.Defaults |= NotificationDefaults.Vibrate;
            }

            var notifManager = (global::Android.App.NotificationManager)context.GetSystemService(global::Android.App.Service.NotificationService);
            // The long id is truncated to int. Equal ids replace an earlier notification.
            notifManager.Notify((int)id, notification);
        }
    }
}
