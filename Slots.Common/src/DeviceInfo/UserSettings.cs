using System;
using System.Collections.Generic;
using Slots.Common.Authentication.SocialNetwork;
using Slots.Common.Lobby.Model.UserInfo;

namespace Slots.Common.DeviceInfo
{
    /// <summary>
    /// The player's settings and the app's remembered state on this device, kept in the key-value
    /// storage so they outlive the run.
    /// </summary>
    public class UserSettings
    {
        private readonly IKeyValueStorage _storage;

        public UserSettings(IKeyValueStorage storage)
        {
            _storage = storage;
        }

        /// <summary>
        /// The form a service started outside the app calls, with null for the last two; only the
        /// storage is kept (the app's container builds the settings with the one above).
        /// </summary>
        public UserSettings(IKeyValueStorage storage, object unused0, object unused1)
            : this(storage)
        {
        }

        public string Guid
        {
            get { return _storage.Get<string>("Guid"); }
            set { _storage.Put("Guid", value); }
        }

        /// <summary>
        /// The id the anonymous login goes by.
        /// </summary>
        public string AuthenticationGuid
        {
            get { return _storage.Get<string>("AuthenticationGuid"); }
            set { _storage.Put("AuthenticationGuid", value); }
        }

        public SocialNetworkUserInfo SocialNetworkUserInfo
        {
            get { return _storage.Get<SocialNetworkUserInfo>("SocialNetworkUserInfo"); }
            set { _storage.Put("SocialNetworkUserInfo", value); }
        }

        public bool NotificationsEnabled
        {
            get { return _storage.Get("NotificationsEnabled", true); }
            set { _storage.Put("NotificationsEnabled", value); }
        }

        public bool SoundsEnabled
        {
            get { return _storage.Get("SoundsEnabled", true); }
            set { _storage.Put("SoundsEnabled", value); }
        }

        public RateAction RateUsRateAction
        {
            get { return _storage.Get("RateUsRateAction", RateAction.Later); }
            set { _storage.Put("RateUsRateAction", value); }
        }

        public bool ShouldResendRateUsResult
        {
            get { return _storage.Get("ShouldResendRateUsResult", false); }
            set { _storage.Put("ShouldResendRateUsResult", value); }
        }

        public bool AccountWasRestored
        {
            get { return _storage.Get("AccountWasRestored", false); }
            set { _storage.Put("AccountWasRestored", value); }
        }

        public long RestoredUserId
        {
            get { return _storage.Get("RestoredUserId", 0L); }
            set { _storage.Put("RestoredUserId", value); }
        }

        public bool ContestsPopupShown
        {
            get { return _storage.Get("ContestsPopupShown", false); }
            set { _storage.Put("ContestsPopupShown", value); }
        }

        public DateTime DisplayAccountRestoreReminderDate
        {
            get { return _storage.Get("DisplayAccountRestoreReminderDate", DateTime.MinValue); }
            set { _storage.Put("DisplayAccountRestoreReminderDate", value); }
        }

        public DateTime DisplayAccountRestoreReminderForNewUserDate
        {
            get { return _storage.Get("DisplayAccountRestoreReminderForNewUserDate", DateTime.MinValue); }
            set { _storage.Put("DisplayAccountRestoreReminderForNewUserDate", value); }
        }

        /// <summary>
        /// True once a restore code was asked for (the reminder date is set then).
        /// </summary>
        public bool IsSentRestorationToken
        {
            get { return _storage.Contains("DisplayAccountRestoreReminderDate"); }
        }

        public Dictionary<string, string> GalmeriaCustomFields
        {
            get { return _storage.Get("GalmeriaCustomFields", new Dictionary<string, string>()); }
            set { _storage.Put("GalmeriaCustomFields", value); }
        }

        public List<long> ShowPurchaseRestoreUserDbIds
        {
            get { return _storage.Get("ShowPurchaseRestoreUserDbIds", new List<long>()); }
            set { _storage.Put("ShowPurchaseRestoreUserDbIds", value); }
        }

        public bool HasSeenMergeLimit(string socialNetworkUserId)
        {
            return _storage.Get("MergeLimitSeen_" + socialNetworkUserId, false);
        }

        public void SetMergeLimitSeen(string socialNetworkUserId)
        {
            _storage.Put("MergeLimitSeen_" + socialNetworkUserId, true);
        }

        /// <summary>
        /// The local file a downloaded package was saved as; the package's own name until then.
        /// </summary>
        public string GetPackageLocalFileName(string fileName)
        {
            return _storage.Get("Package_" + fileName, fileName);
        }

        public void SetPackageLocalFileName(string fileName, string localFileName)
        {
            _storage.Put("Package_" + fileName, localFileName);
        }
    }
}
