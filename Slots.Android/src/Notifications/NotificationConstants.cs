using Android.Content;

namespace Slots.Android.Notifications
{
	public static class NotificationConstants
	{
		public const string IntentPushRegistered = "@PACKAGE_NAME@.intent.PUSH_REGISTERED";
		public const string IntentPushMessage = "@PACKAGE_NAME@.intent.PUSH_RECEIVED";
		public const string IntentRefreshInbox = "@PACKAGE_NAME@.intent.REFRESH_INBOX";
		/// <summary>
		/// ReminderService uses this to target the activity that a notification tap opens.
		/// </summary>
		public const string NotificationIntentClass = "@PACKAGE_NAME@.WildLuckCasino";

		public static string GetIntentPushRegistered(Context context)
		{
			return IntentPushRegistered.Replace("@PACKAGE_NAME@", context.PackageName);
		}

		public static string GetIntentPushMessage(Context context)
		{
			return IntentPushMessage.Replace("@PACKAGE_NAME@", context.PackageName);
		}

		public static string GetIntentRefreshInbox(Context context)
		{
			return IntentRefreshInbox.Replace("@PACKAGE_NAME@", context.PackageName);
		}

		public static string GetNotificationIntentClass(Context context)
		{
			return NotificationIntentClass.Replace("@PACKAGE_NAME@", context.PackageName);
		}
	}
}
