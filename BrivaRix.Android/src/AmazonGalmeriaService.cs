/*
 * Provides a notification service for this build variant that overrides each hook of the shared
 * notification base with a fixed result. It shows, refreshes and initialises nothing, reports no
 * unread messages and no device tags, and reports tag and alias updates as successful without
 * sending anything.
 */
using System.Collections.Generic;
using Slots.Common.Authentication;
using Slots.Common;
using Slots.Common.Config;

namespace BrivaRix.Android
{
	public class AmazonGalmeriaService : BrivaRix.Common.Notifications.GalmeriaServiceBase
	{
        public AmazonGalmeriaService(UserService userService, IEventAggregator eventAggregator, DynamicConfig config, Slots.Common.DeviceInfo.UserSettings userSettings, BrivaRix.Common.CompatibilityManager compatibilityManager)
			: base(userService, eventAggregator, config, userSettings, compatibilityManager)
        {
        }

		public override string SupplierToken
		{
			get { return string.Empty; }
		}

		protected override string SecretKey
		{
			get { return string.Empty; }
		}

		protected override string GetDeviceToken()
		{
			return string.Empty;
		}

		protected override int GetNumberOfUnreadMessages()
		{
			return 0;
		}

		protected override void ShowInbox()
		{
		}

		protected override void RefreshInbox()
		{
		}

		protected override void BeginInitialization(bool notificationsEnabled)
		{
		}

		protected override void ShowPendingRichMessage()
		{
		}

		protected override string[] GetDeviceTags()
		{
			return new string[0];
		}

		protected override bool UpdateDeviceTags(string[] tagsToAdd, string[] tagsToRemove)
		{
			return true;
		}

		/// <summary>
		/// The alias comes from the base class's LocalAlias, so whatever alias the base keeps
		/// locally is what callers read back.
		/// </summary>
		protected override string GetDeviceAlias()
		{
			return LocalAlias;
		}

		protected override bool UpdateDeviceAlias(string alias)
		{
			return true;
		}

		protected override void UpdateDeviceCustomFields(Dictionary<string, string> fields)
		{
		}
	}
}
