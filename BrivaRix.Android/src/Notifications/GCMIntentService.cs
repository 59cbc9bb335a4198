/*
 * Handles GCM callbacks as an Android service. On registration it sets the Galmeria SDK's ready
 * and registered flags and rebroadcasts the registration id, which PushRegisteredBroadcastReceiver
 * turns into RemoteNotificationsRegisteredEvent. Each incoming message is repacked into a new
 * intent carrying a message id, rich flag, title, description, alert and sound. That intent goes
 * out as an ordered broadcast on the push-message action, so PushInForegroundBroadcastReceiver can
 * abort it. Exceptions in registration and intent handling are swallowed so they do not stop the
 * app.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Com.Galmeria;
using Com.Galmeria.Exceptions;
using Com.Galmeria.Utils;
using PushSharp.Client;

using System.Diagnostics.CodeAnalysis;
using Slots.Android.Notifications;

namespace BrivaRix.Android.Notifications
{
    [SuppressMessage("Microsoft.Maintainability", "CA1053:StaticHolderTypesShouldNotHaveConstructors", Justification = "Android managed code")]
    [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", Justification = "Android managed code")]
    [SuppressMessage("Android.Lint.AndroidLintLogConditionalUiAccess", "AndroidLintLogConditionalUiAccess", Justification = "Android managed code")]
    [SuppressMessage("Android.Lint.AndroidLintDeprecation", "AndroidLintDeprecation", Justification = "Android managed code")]
    [Service]
    public class GCMIntentService : PushHandlerServiceBase
    {
        /// <summary>
        /// The sender id comes from the Galmeria SDK for the given context.
        /// </summary>
        protected string[] GetSenderIds(Context context)
        {
            // Returns a one-element array holding the sender id the SDK reports for this context.
            return new[] { GalmeriaManager.GetSenderId(context) };
        }

        protected override void OnRegistered(Context context, string registrationId)
        {
            // The debug lines are numbered as setup steps; step 4/5 is logged inside
            // RegisterOnSite.
            Utils.Debug(string.Format("Setup DEBUG: 3/5 - registered in GCM, got id {0}", registrationId));

            try
            {
                // SDK client exceptions go to the SDK's debug helper; any other exception is
                // dropped by the second catch.
                RegisterOnSite(registrationId);
            }
            catch (GalmeriaClientException exception)
            {
                Utils.DebugException(exception);
            }
            catch
            {
                // An exception in the application code should not prevent the application from starting
            }
        }

        protected override void OnHandleIntent(Intent intent)
        {
            try
            {
                base.OnHandleIntent(intent);
            }
            catch
            {
                // An exception in the application code should not prevent the application from starting
            }
        }

        private void RegisterOnSite(string registrationId)
        {
            Utils.Debug("Setup DEBUG: 4/5 - register on galmeria server");
            // The SDK is flagged ready and registered before the id is announced, so the flags are
            // already set when receivers get the broadcast.
            GalmeriaManager.SetReady(Java.Lang.Boolean.True);
            GalmeriaManager.SetConfiguration("REGISTERED_ON_GALMERIA", Java.Lang.Boolean.ValueOf(true));

            // Broadcast that push has been registered
            var intent = new Intent(NotificationConstants.GetIntentPushRegistered(ApplicationContext));
            // This key and the NotificationConstants action must match what
            // PushRegisteredBroadcastReceiver reads.
            intent.PutExtra("DEVICE_TOKEN", registrationId);
            SendBroadcast(intent);
        }

        protected override void OnUnRegistered(Context context, string registrationId)
        {
            Utils.Debug(string.Format("Unregistered : {0}", registrationId));
        }

        protected override void OnError(Context context, string errorId)
        {
            Utils.Debug(string.Format("Got error : {0}", errorId));
        }

        protected override void OnMessage(Context context, Intent intent)
        {
            // A message without extras is dropped, and nothing is broadcast.
            var bundle = intent.Extras;
            if (bundle == null)
            {
                return;
            }

            var isRich = false;

            var alert = bundle.GetString("alert");
            var alertSound = bundle.GetString("sound");

            long messageId = 0;
            string val = null;
            // The "apbcd" key takes precedence over "p", and only "apbcd" marks the message as
            // rich; e.g. apbcd "42" gives id 42 and rich, while p "7" gives id 7 and not rich.
            if (bundle.ContainsKey("apbcd"))
            {
                try
                {
                    val = bundle.GetString("apbcd");
                    messageId = Java.Lang.Long.ParseLong(val);
                }
                catch (Java.Lang.NumberFormatException e)
                {
                    Utils.Log("onMessage error: cannot parse message id=" + val);
                    Utils.DebugException(e);
                }
                catch (Java.Lang.Exception e)
                {
                    Utils.DebugException(e);
                }
                // Set after the try, so the message is still marked rich when the value failed to
                // parse.
                isRich = true;
            }
            else if (bundle.ContainsKey("p"))
            {
                try
                {
                    val = bundle.GetString("p");
                    messageId = Java.Lang.Long.ParseLong(val);
                }
                catch (Java.Lang.NumberFormatException e)
                {
                    Utils.Log("onMessage error: cannot parse message p= " + val);
                    Utils.DebugException(e);
                }
                catch (Java.Lang.Exception e)
                {
                    Utils.DebugException(e);
                }
            }

            // A missing or unparsable id falls back to a random int; e.g. with neither key
            // present, the broadcast carries a random id with hasMessage false.
            if (messageId == 0)
            {
                messageId = new Java.Util.Random().NextInt();
            }

            String description = null;
            // Stays null when the key is absent, and that null is still put into the extras.
            if (bundle.ContainsKey("push_description"))
            {
                description = bundle.GetString("push_description");
            }

            String title;
            // Without "push_title", the app name string resource is used as the title.
            if (bundle.ContainsKey("push_title"))
            {
                global::Android.Util.Log.Debug("Slots", "Setting push message title from intent 'push_title' value");
                title = bundle.GetString("push_title");
            }
            else
            {
                global::Android.Util.Log.Debug("Slots", "Setting push message title from app title.");

                var defaultTitle = context.GetString(Resource.String.AppName);
                global::Android.Util.Log.Debug("Slots", string.Format("Value from 'R.string.app_name' is '{0}'", defaultTitle));

                title = defaultTitle;
            }

            // New message
            var intentToSend = new Intent(NotificationConstants.GetIntentPushMessage(context));
            // AndroidGalmeriaService.GetRichMessageId reads exactly these "messageId" and
            // "hasMessage" keys.
            intentToSend.PutExtra("messageId", messageId);
            intentToSend.PutExtra("hasMessage", isRich);
            intentToSend.PutExtra("title", title);
            intentToSend.PutExtra("push_description", description);

            intentToSend.PutExtra("alert", alert);
            intentToSend.PutExtra("sound", alertSound);
            // Resend message as ordered broadcast
            SendOrderedBroadcast(intentToSend, null);
        }
    }
}
