/*
 * Connects the shared GalmeriaServiceBase logic to the Galmeria Android SDK. It reads the SDK keys
 * from DynamicConfig, starts the SDK in BeginInitialization and maps tag, alias, custom-field,
 * inbox and unread-count calls onto GalmeriaService. Initialization completes through
 * CompleteInitialization in one of two ways: directly, when a stored device token exists, or
 * later, when RemoteNotificationsRegisteredEvent arrives through the IListener handler. Inbox
 * refreshes run as background tasks serialized by a static lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Com.Galmeria;
using Com.Galmeria.Activities;
using Com.Galmeria.Asyncs;
using Com.Galmeria.Utils;
using PushSharp.Client;
using Slots.Android;
using BrivaRix.Common;
using BrivaRix.Common.Notifications;
using Slots.Android.Notifications;
using Slots.Common;
using Slots.Common.Authentication;
using Slots.Common.Config;
using Slots.Common.DeviceInfo;
using Slots.Common.Events;
using XLog;
using Exception = System.Exception;

namespace BrivaRix.Android.Notifications
{
    /// <summary>
    /// Push service bridge for the Galmeria SDK. A message id from a launch intent is shown at once
    /// if the SDK is initialized, otherwise it is kept until ShowPendingRichMessage runs.
    /// </summary>
    public class AndroidGalmeriaService : GalmeriaServiceBase, IListener<RemoteNotificationsRegisteredEvent>
    {
        private static readonly Logger Log = LogManager.Default.GetLogger(typeof(AndroidGalmeriaService).Name);
        /// <summary>
        /// Static, so refreshes from every instance share one lock, and overlapping RefreshInbox
        /// tasks run their loads one at a time.
        /// </summary>
        private static readonly object UpdateLocker = new object();

        private readonly Activity _activity;
        /// <summary>
        /// Set by HandleIntent only while the base is not initialized; a later call overwrites an
        /// unshown earlier intent, so only the newest is kept until ShowPendingRichMessage consumes
        /// it.
        /// </summary>
        private Intent _launchIntent;
        /// <summary>
        /// Caches for SupplierToken and SecretKey; once filled they are never re-read from
        /// DynamicConfig.
        /// </summary>
        private string _sdkKey;
        private string _secretKey;

        public AndroidGalmeriaService(Activity activity, UserService userService, IEventAggregator eventAggregator, DynamicConfig config, UserSettings userSettings, CompatibilityManager compatibitityManager)
            : base(userService, eventAggregator, config, userSettings, compatibitityManager)
        {
            _activity = activity;
        }

        public override string SupplierToken
        {
            // The first read stores the config value, or string.Empty when the config returns
            // null, so the config is not queried again for a missing key.
            get { return _sdkKey = _sdkKey ?? Config.GetValueAsString("other:android_galmeria_sdk_key") ?? string.Empty; }
        }

        protected override string SecretKey
        {
            get { return _secretKey = _secretKey ?? Config.GetValueAsString("other:android_galmeria_secret_key") ?? string.Empty; }
        }

        /// <summary>
        /// Reads the token the SDK keeps in its shared preferences; any failure is logged and
        /// returns an empty string, which BeginInitialization treats as no token yet.
        /// </summary>
        protected override string GetDeviceToken()
        {
            var deviceToken = string.Empty;

            try
            {
                deviceToken = GalmeriaManager.GetSharedPreferences(_activity.ApplicationContext).GetString("registration_values_pt", string.Empty);
            }
            catch (Exception e)
            {
                Log.Error("Could not get 'registration_values_pt'.", e);
            }

            return deviceToken;
        }

        /// <summary>
        /// The activity's current Intent extras go to the SDK first, whether or not the base is
        /// initialized.
        /// </summary>
        public void HandleIntent(Intent launchIntent)
        {
            ParseExtraFields(_activity.Intent);

            // If SDK is already initialized - show message right here, otherwise pass intent to 
            // BeginInitialization where pending message is looked up and displayed
            if (Initialized)
            {
                var messageId = GetRichMessageId(launchIntent);
                // Zero means GetRichMessageId found no rich message, so nothing is opened.
                if (messageId != 0)
                {
                    ShowRichMessage(messageId);
                }
            }
            else
            {
                // Remember intent for the future
                _launchIntent = launchIntent;
            }
        }

        /// <summary>
        /// Failure paths disable the service and call CompleteInitialization(false). The success
        /// path enables the service but completes only when a device token is already stored;
        /// otherwise completion waits for the registration event handled at the end of this class.
        /// </summary>
        protected override void BeginInitialization(bool notificationsEnabled)
        {
            try
            {
                // Without this package the SDK is never started, and failure is reported at once.
                if (!_activity.HasPackageInstalled("com.google.android.gsf"))
                {
                    SetServiceEnabled(false);
                    CompleteInitialization(false);
                    Log.Error("Galmeria could not been initialized because package 'com.google.android.gsf' is missing.");
                    return;
                }

                GalmeriaManager.SetDebug(false);
                // Reading SupplierToken and SecretKey here fills their caches; an absent key is
                // passed as string.Empty.
                new InitAsync(_activity.ApplicationContext, SupplierToken, SecretKey, "com.telrania.wildluckcasino.WildLuckCasino", true).Execute();
                ParseExtraFields(_activity.Intent);
                // OnStart is forwarded only when the SDK reports a non-zero AppId_V3.
                if (GalmeriaManager.AppId_V3.LongValue() != 0)
                {
                    OnStart();
                }

                SetServiceEnabled(true);
            }
            catch (Exception e)
            {
                // Any exception during start-up is handled like the missing-package case, and the
                // return skips the token lookup below.
                SetServiceEnabled(false);
                CompleteInitialization(false);
                Log.Error("GalmeriaManager initialization failed: ", e);
                return;
            }

            // Reached only on the success path; an empty token leaves initialization pending until
            // RemoteNotificationsRegisteredEvent arrives.
            var deviceToken = GetDeviceToken();
            if (!string.IsNullOrEmpty(deviceToken))
            {
                CompleteInitialization(true, deviceToken);
            }
        }

        /// <summary>
        /// OnStart and OnStop are thin forwarders to the SDK's lifecycle hooks; OnStart is also
        /// called from BeginInitialization.
        /// </summary>
        internal void OnStart()
        {
            GalmeriaService.OnStart();
        }

        internal void OnStop()
        {
            GalmeriaService.OnStop();
        }

        /// <summary>
        /// A null intent or extras bundle is ignored. Java and managed exceptions from the SDK are
        /// logged rather than thrown, so HandleIntent and BeginInitialization carry on after a
        /// parse error.
        /// </summary>
        internal void ParseExtraFields(Intent intent)
        {
            if (intent == null || intent.Extras == null)
            {
                return;
            }

            try
            {
                if (intent != null && intent.Extras != null)
                {
                    GalmeriaService.ParseExtraFields(intent.Extras);
                }
            }
            catch (Java.Lang.Exception javaException) // Galmeria code throws exeptions sometimes. 
            {
                Log.Error("GalmeriaService ParseExtraFields error: ", javaException);
            }
            catch (Exception e)
            {
                Log.Error("GalmeriaService ParseExtraFields error: ", e);
            }
        }

        protected override string[] GetDeviceTags()
        {
            var tags = GalmeriaService.DeviceTags ?? new string[0]; // Prevent 'null' value.
            // Null entries are dropped; e.g. {"a", null, "b"} becomes {"a", "b"}.
            return tags.Where(t => t != null).ToArray();
        }

        /// <summary>
        /// Both arrays must be non-null. Each non-empty array makes one SDK call, and the results
        /// are ANDed: add true and remove false gives false, while two empty arrays give true with
        /// no SDK call.
        /// </summary>
        protected override bool UpdateDeviceTags(string[] tagsToAdd, string[] tagsToRemove)
        {
            var result = true;

            if (tagsToAdd.Length > 0)
            {
                result &= GalmeriaService.AddTagsToDevice(new List<string>(tagsToAdd));
            }

            if (tagsToRemove.Length > 0)
            {
                result &= GalmeriaService.RemoveTagsFromDevice(new List<string>(tagsToRemove));
            }

            return result;
        }

        protected override string GetDeviceAlias()
        {
            return GalmeriaService.DeviceAlias;
        }

        protected override bool UpdateDeviceAlias(string alias)
        {
            // A null or empty alias counts as success without any SDK call; otherwise the SDK's
            // result is returned.
            return string.IsNullOrEmpty(alias) || GalmeriaService.SetDeviceAlias(alias);
        }

        protected override void UpdateDeviceCustomFields(Dictionary<string, string> fields)
        {
            // One SDK call per dictionary entry; an empty dictionary makes none, and a null one
            // throws.
            foreach (var field in fields)
            {
                GalmeriaService.SetCustomField(field.Key, field.Value);
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "Managed code")]
        protected override void ShowInbox()
        {
            // Opens the SDK's Inbox activity from the current activity.
            var intent = new Intent(_activity, typeof (Inbox));
            _activity.StartActivity(intent);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "Managed code")]
        protected override void RefreshInbox()
        {
            // The load runs off the caller's thread. If the SDK is not ready, the task exits
            // without loading and without raising OnUnreadMessagesChanged.
            Task.Run(() =>
            {
                lock (UpdateLocker)
                {
                    if (!GalmeriaService.IsReady)
                    {
                        return;
                    }

                    new Com.Galmeria.Inbox.Update().LoadDeviceMessages_V3("Regular");
                    // Raised only after LoadDeviceMessages_V3 returns, while the lock is still
                    // held.
                    OnUnreadMessagesChanged();
                }
            });
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "Managed code")]
        protected override int GetNumberOfUnreadMessages()
        {
            return GalmeriaService.UnreadMessages;
        }

        protected override void ShowPendingRichMessage()
        {
            // The stored intent is cleared even when its id is zero, so each stored intent is
            // processed once at most.
            if (_launchIntent != null)
            {
                var messageId = GetRichMessageId(_launchIntent);
                if (messageId != 0)
                {
                    ShowRichMessage(messageId);
                }

                _launchIntent = null;
            }
        }

        // Extracts RichMessage ID from an application intent
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "Managed code")]
        private long GetRichMessageId(Intent intent)
        {
            var messageId = 0L;
            try
            {
                // Both the "messageId" extra and a true "hasMessage" flag are required; these are
                // the extras that ShowRichMessage and GCMIntentService.OnMessage write. E.g.
                // hasMessage false with messageId 42 gives 0. Any exception, including one from a
                // null intent, also gives 0.
                if (intent.HasExtra("messageId") && intent.GetBooleanExtra("hasMessage", false))
                {
                    messageId = intent.GetLongExtra("messageId", 0);
                }
            }
            catch
            {
            }

            return messageId;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "Managed code")]
        private void ShowRichMessage(long messageId)
        {
            // Carries the same extras that GetRichMessageId reads, plus OPENED_FROM_NOTIFICATION.
            // With ClearTop, if an InboxMessage activity already runs in the task, Android closes
            // the activities above it and delivers this intent to that activity instead of
            // stacking a new one.
            var intent = new Intent(_activity, typeof(InboxMessage));
            intent.SetFlags(ActivityFlags.ClearTop);
            intent.PutExtra("OPENED_FROM_NOTIFICATION", true);
            intent.PutExtra("messageId", messageId);
            intent.PutExtra("hasMessage", true);

            _activity.StartActivity(intent);
        }

        void IListener<RemoteNotificationsRegisteredEvent>.Handle(RemoteNotificationsRegisteredEvent message)
        {
            // Completes as successful only for a non-empty token; the token, possibly null, is
            // passed on in both cases.
            CompleteInitialization(!string.IsNullOrEmpty(message.DeviceToken), message.DeviceToken);
        }
    }
}
