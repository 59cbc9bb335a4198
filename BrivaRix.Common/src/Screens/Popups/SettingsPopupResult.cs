/*
 * Carries the action chosen in the settings popup together with the sound and notification flags
 * read when it closed.
 */
namespace BrivaRix.Common.Screens.Popups
{
	public class SettingsPopupResult
	{
		public SettingsPopupResult(SettingsPopupResultType resultType, bool soundOn, bool notificationsOn)
		{
			SoundOn = soundOn;
			NotificationsOn = notificationsOn;
			ResultType = resultType;
		}

		public bool SoundOn { get; set; }

		public bool NotificationsOn { get; set; }

		public SettingsPopupResultType ResultType { get; set; }
	}
}
