using System;
using Android.App;
using Android.Content;
using Android.OS;
using Slots.Common.Notifications;
using Notification = Android.App.Notification;

namespace Slots.Android.Notifications
{
	/// <summary>
	/// Schedules a single local reminder through AlarmManager and later shows it as a status-bar
	/// notification. ScheduleNotification packs the title and text into a Bundle and sets an RTC
	/// alarm for a pending service intent with a fixed request code. CancelNotification rebuilds
	/// the matching pending intent to cancel that alarm. When the alarm fires, ReminderService
	/// unpacks the message, checks the user's notification setting and posts a notification whose
	/// tap opens the class named by NotificationConstants, with the message attached. Because only
	/// one request code is used, each new schedule replaces the previous one.
	/// </summary>
	public class AndroidNotificationProcessor : INotificationProcessor
	{
		/// <summary>
		/// Scheduling and cancelling share this request code, and the alarm manager needs it to
		/// match the scheduled intent.
		/// </summary>
		public const int LocalNotificationId = 2838;

		private readonly Context _context;
		private readonly AlarmManager _alarmManager;

		public AndroidNotificationProcessor(Context context)
		{
			_context = context;
			_alarmManager = (AlarmManager) _context.GetSystemService(Context.AlarmService);
		}

		public void CancelNotification()
		{
			var intent = new Intent(_context, typeof (ReminderService));
			// Built with the same service class and request code as in ScheduleNotification, so
			// the alarm manager treats it as the same pending intent.
			PendingIntent pendingIntent = PendingIntent.GetService(_context, LocalNotificationId, intent, PendingIntentFlags.CancelCurrent);
			_alarmManager.Cancel(pendingIntent);
		}

		public void ScheduleNotification(LocalNotificationMessage message, TimeSpan time)
		{
			Java.Util.Calendar cal = Java.Util.Calendar.Instance;
			// A zero delay becomes 10 seconds, so TimeSpan.Zero fires 10000 ms from now, while 5
			// minutes adds 300000 ms. The milliseconds are cast to int, so the span must fit that
			// range, which is about 24.8 days.
			cal.Add(Java.Util.CalendarField.Millisecond, (int) (Math.Abs(time.TotalMilliseconds - 0.0) < double.Epsilon ? 10 * 1000 : time.TotalMilliseconds));
			var intent = new Intent(_context, typeof (ReminderService));
			intent.PutExtras(message.ToBundle());
			// CancelCurrent drops any earlier pending intent, so the new extras take effect.
			PendingIntent pendingIntent = PendingIntent.GetService(_context, LocalNotificationId, intent, PendingIntentFlags.CancelCurrent);
			// Rtc counts in wall-clock time and does not wake a sleeping device; the alarm is
			// delivered when the device is next awake.
			_alarmManager.Set(AlarmType.Rtc, cal.TimeInMillis, pendingIntent);
		}
	}

	/// <summary>
	/// The same two key names are used for packing and unpacking, so both directions stay in step.
	/// </summary>
	public static class LocalNotificationMessageExtensions
	{
		private const string Title = "Title";
		private const string Message = "Message";

		public static Bundle ToBundle(this LocalNotificationMessage message)
		{
			// A null message gives a null bundle, which leaves the intent without extras.
			if (message == null)
			{
				return null;
			}
			var bundle = new Bundle();
			bundle.PutString(Title, message.Title);
			bundle.PutString(Message, message.Message);
			return bundle;
		}

		public static LocalNotificationMessage ToNotificationMessage(this Bundle bundle)
		{
			if (bundle == null)
			{
				return null;
			}

			// Missing keys become empty strings rather than null.
			return new LocalNotificationMessage
			{
				Title = bundle.GetString(Title) ?? string.Empty,
				Message = bundle.GetString(Message) ?? string.Empty,
			};
		}
	}

	[Service]
	public class ReminderService : IntentService
	{
		public ReminderService()
			: base("ReminderService")
		{
		}

		protected override void OnHandleIntent(Intent intent)
		{
			// Absent extras yield a null message, and the service then does nothing.
			LocalNotificationMessage message = intent.Extras.ToNotificationMessage();
			if (message == null)
			{
				return;
			}

			Context context = ApplicationContext;
			// The settings are read fresh from the "UserSettings" preferences each time, so the
			// notification switch the user has at firing time is the one that applies.
			var settings = new Slots.Common.DeviceInfo.UserSettings(new SettingsStorage(context, "UserSettings"), null, null);
			if (!settings.NotificationsEnabled)
			{
				return;
			}

			var notificationIntent = new Intent();
			notificationIntent.SetClassName(context, NotificationConstants.GetNotificationIntentClass(context));
			notificationIntent.PutExtras(message.ToBundle());

			// The icon is looked up by the drawable name "icon" in the app's own package.
			var notification = new Notification(context.Resources.GetIdentifier("icon", "drawable", context.PackageName), message.Title);
			// AutoCancel removes the notification when it is tapped.
			notification.Flags = NotificationFlags.AutoCancel;
			notification.Defaults = NotificationDefaults.Sound | NotificationDefaults.Vibrate;

			var pi = PendingIntent.GetActivity(context, 0, notificationIntent, 0);

			notification.SetLatestEventInfo(context, message.Title, message.Message, pi);

			var notificationManager = (NotificationManager) context.GetSystemService(Context.NotificationService);

			// The fixed ID 1 means a new reminder replaces any reminder still on display.
			notificationManager.Notify(1, notification);
		}
	}
}
