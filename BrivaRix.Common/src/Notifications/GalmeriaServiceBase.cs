/*
 * Base for a push-notification and inbox service that mirrors local player data onto the device
 * registration held by a subclass: tags, an alias and three custom fields. Initialize restores
 * saved custom fields and asks the subclass to start. The subclass then calls
 * CompleteInitialization, which syncs tags, alias and fields on a background task if the service
 * is enabled. Event handlers update the local copies as authentication, purchases, sessions and
 * user info change, then resync in the background. Each sync runs only once the service is both
 * enabled and initialized, and it diffs local state against remote state through the abstract
 * members.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Slots.Common.Notifications;
using Slots.Common.Authentication;
using Slots.Common.Authentication.SocialNetwork;
using Slots.Common;
using Slots.Common.Events;
using Slots.Common.Authentication.Flow;
using Slots.Common.DeviceInfo;
using Slots.Common.Lobby.Model;
using Slots.Common.Config;

namespace BrivaRix.Common.Notifications
{
    public abstract class GalmeriaServiceBase : IGalmeriaService, IListener<NotificationsEnabledChangedEvent>, IListener<InboxRefreshEvent>, IListener<InboxShowEvent>, IListener<InboxShowPendingRichEvent>, IListener<AuthenticationStateChangedEvent>, IListener<AuthenticationSessionChangedEvent>, IListener<UserInfoLoadedEvent>, IListener<GameResumedEvent>, IListener<SaleEvent>
    {
        private readonly UserService _userService;
        private readonly IEventAggregator _eventAggregator;
        protected readonly DynamicConfig Config;
        private readonly UserSettings _userSettings;
        private readonly CompatibilityManager _compatibilityManager;
        /// <summary>
        /// Gates syncs, inbox calls, the unread count and the device token; only SetServiceEnabled
        /// changes it.
        /// </summary>
        private bool _serviceEnabled;
        /// <summary>
        /// Together with _initialized this lets Initialize start at most once; _initializing stays
        /// true until the subclass calls CompleteInitialization.
        /// </summary>
        private bool _initializing;
        private bool _initialized;
        private bool _pushEnabled;
        private string _deviceToken;
        /// <summary>
        /// Set by Initialize and cleared by the first SyncDeviceTags run, which uses it to adopt
        /// the remote paid/not_paid state before diffing.
        /// </summary>
        private bool _firstTimeSyncHack;
        public abstract string SupplierToken { get; }
        protected abstract string SecretKey { get; }
        protected abstract void BeginInitialization(bool notificationsEnabled);
        protected abstract void ShowPendingRichMessage();
        protected abstract int GetNumberOfUnreadMessages();
        protected abstract void ShowInbox();
        protected abstract void RefreshInbox();
        protected abstract string[] GetDeviceTags();
        protected abstract bool UpdateDeviceTags(string[] tagsToAdd, string[] tagsToRemove);
        protected abstract string GetDeviceAlias();
        protected abstract bool UpdateDeviceAlias(string alias);
        protected abstract void UpdateDeviceCustomFields(Dictionary<string, string> fields);
        /// <summary>
        /// Tags wanted on the device. SyncDeviceTags removes any remote tag missing from this list,
        /// so tags added remotely by other means are dropped on the next sync.
        /// </summary>
        private readonly List<string> _localTags = new List<string>(4);
        
        /// <summary>
        /// Stays empty until a session event sets it; SyncDeviceAlias does nothing while it is
        /// empty.
        /// </summary>
        private string _localAlias = String.Empty;
        /// <summary>
        /// Seeded with the three keys so that Initialize restores only these from saved settings
        /// and ignores any other saved keys.
        /// </summary>
        private readonly Dictionary<string, string> _localCustomFields = new Dictionary<string, string>() { { "FirstName", null }, { "Level", null }, { "Country", null } };

        protected GalmeriaServiceBase(UserService userService, IEventAggregator eventAggregator, DynamicConfig config, UserSettings userSettings, CompatibilityManager compatibilityManager)
        {
            _userService = userService;
            _eventAggregator = eventAggregator;
            Config = config;
            _userSettings = userSettings;
            _compatibilityManager = compatibilityManager;
            
        }
        protected bool Initialized
        {
            get { return _initialized; }
        }

        public bool ServiceEnabled
        {
            get { return _serviceEnabled; }
        }
        public bool NotificationsEnabled { get; private set; }
        /// <summary>
        /// Returns zero while the service is disabled, without calling into the subclass.
        /// </summary>
        public int UnreadMessages
        {
            get
            {
                if (_serviceEnabled)
                {
                    return GetNumberOfUnreadMessages();
                }
                return 0;
            }
        }
        public string DeviceToken
        {
            get
            {
                if (_serviceEnabled)
                {
                    // Returns the token given to CompleteInitialization unless a subclass
                    // overrides GetDeviceToken; a null token becomes empty.
                    return GetDeviceToken() ?? String.Empty;
                }
                return String.Empty;
            }
        }

        public string LocalAlias
        {
            get
            {
                return _localAlias;
            }
        }

        public void Initialize()
        {
            if (_initializing || _initialized) return;
            _initializing = true;

            foreach (KeyValuePair<string, string> pair in _userSettings.GalmeriaCustomFields)
            {
                if (_localCustomFields.ContainsKey(pair.Key))
                {
                    _localCustomFields[pair.Key] = pair.Value;
                }
            }

            _firstTimeSyncHack = true;

            Log.Debug("BeginInitialization()");
           
            // The subclass starts its registration with the saved notification preference and
            // reports back later through CompleteInitialization.
            BeginInitialization(_userSettings.NotificationsEnabled);
        }
       
        /// <summary>
        /// Only sets the flag. Enabling the service after CompleteInitialization does not run
        /// OnInitialized, so syncs wait for the next event that triggers them.
        /// </summary>
        public void SetServiceEnabled(bool serviceEnabled)
        {
            _serviceEnabled = serviceEnabled;
        }

       

        public void Refresh()
        {
            if (_serviceEnabled)
            {
                Log.Debug("Inbox Refresh");
                RefreshInbox();
            }
        }

        /// <summary>
        /// Records the push state and token and clears _initializing even when the service is
        /// disabled, so Initialize will not start again.
        /// </summary>
        protected void CompleteInitialization(bool pushEnabled, string deviceToken = null)
        {
            Log.Debug(string.Format("CompleteInitialization(bool pushEnabled = {0}, string deviceToken = {1})", pushEnabled, deviceToken));
            _pushEnabled = pushEnabled;
            _deviceToken = deviceToken;
            _initialized = true;
            _initializing = false;

            if (!_serviceEnabled) return;

            OnInitialized();
        }

        protected virtual void OnInitialized()
        {
                // The three syncs run in order on one pool thread, so the caller does not wait on
                // the subclass calls.
                Task.Run(() =>
                {
                    SyncDeviceTags();
                    SyncDeviceAlias();
                    SyncDeviceCustomFields();
                });
        }

        protected virtual string GetDeviceToken()
        {
            return _deviceToken;
        }

        protected virtual void OnNotificationEnabledChanged(bool notificationsEnabled) { }

        protected void OnUnreadMessagesChanged()
        {
            if (_compatibilityManager.DisableInbox) return;

            // Posted onto the game thread through the dispatcher, carrying the current count,
            // which is zero when the service is disabled.
            _eventAggregator.SendMessageAsync(new InboxUnreadMessagesEvent(UnreadMessages), Static.Dispatcher.ToGameThreadAsync);
        }
        
        /// <summary>
        /// Adds a tag only if it is absent, so the list holds no duplicates.
        /// </summary>
        private void AddTag(string tag)
        {
            if (!_localTags.Contains(tag))
            {
                _localTags.Add(tag);
            }
        }

        private void RemoveTag(string tag)
        {
            _localTags.Remove(tag);
        }

        private void SyncDeviceTags()
        {
            if (_serviceEnabled && _initialized)
            {
                string[] remoteTags = GetDeviceTags();
                Log.Debug(string.Format("SyncDeviceTags: Remote Tags = {0}", String.Join(", ", remoteTags)));
                Log.Debug(string.Format("SyncDeviceTags: Local Tags = {0}", String.Join(", ", _localTags)));

                // On the first sync the remote paid/not_paid tags decide the local one: with
                // neither remote, local gets not_paid and loses paid; with both, local keeps only
                // paid; with just one, local adds that one.
                if (_firstTimeSyncHack)
                {
                    _firstTimeSyncHack = false;
                    
                    if (!remoteTags.Contains("not_paid") && !remoteTags.Contains("paid"))
                    {
                        RemoveTag("paid");
                        AddTag("not_paid");
                    }
                    else if (remoteTags.Contains("not_paid") && remoteTags.Contains("paid"))
                    {
                        RemoveTag("not_paid");
                        AddTag("paid");
                    }
                    else if (remoteTags.Contains("paid"))
                    {
                        AddTag("paid");
                    }
                    else if (remoteTags.Contains("not_paid"))
                    {
                        AddTag("not_paid");
                    }

                    Log.Debug(string.Format("SyncDeviceTags: After first time hack Local Tags = {0}", String.Join(", ", _localTags)));
                }
                // Example: with local {fb_connected, paid} and remote {paid, not_paid}, tagsToAdd
                // is {fb_connected} and tagsToRemove is {not_paid}.
                string[] tagsToAdd = _localTags.Where(r => !remoteTags.Contains(r)).ToArray();
                string[] tagsToRemove = remoteTags.Where(r => !_localTags.Contains(r)).ToArray();


                Log.Debug(string.Format("SyncDeviceTags: Adding Tags = {0}, Removing Tags = {1}", String.Join(", ", tagsToAdd), String.Join(", ", tagsToRemove)));

                // A failed update is only logged; the next sync computes the diff again from fresh
                // remote tags.
                if (UpdateDeviceTags(tagsToAdd, tagsToRemove))
                {
                    Log.Debug("SyncDeviceTags: Success");
                }
                else
                {
                    Log.Warn("SyncDeviceTags: Failed");
                }
            }
        }

        private void SyncDeviceAlias()
        {
            if (_serviceEnabled && _initialized)
            {
                // Skips when the remote alias already matches or the local alias is still empty,
                // so an empty alias is never pushed.
                if (GetDeviceAlias() == LocalAlias || String.IsNullOrEmpty(LocalAlias)) return;

                if (!UpdateDeviceAlias(LocalAlias))
                {
                    Log.Warn("Failed to update device alias.");
                }
            }
        }

        private void SyncDeviceCustomFields()
        {
            if (_serviceEnabled && _initialized)
            {
                // Sends all three fields each time, including any whose value is still null.
                UpdateDeviceCustomFields(_localCustomFields);
            }
        }

        #region IListener 

        /// <summary>
        /// As an async void handler it returns at the first await, so errors are caught here. The
        /// setting and the property change before the subclass hook and the server call, so they
        /// stay changed even if those calls fail.
        /// </summary>
        async void IListener<NotificationsEnabledChangedEvent>.Handle(NotificationsEnabledChangedEvent message)
        {
            _userSettings.NotificationsEnabled = message.Enabled;

            NotificationsEnabled = message.Enabled;

            try
            {
                OnNotificationEnabledChanged(message.Enabled);
            }
            catch (Exception e)
            {
                Log.Error("Failed to handle notification enabled change.", e);
            }

            try
            {
                // Sends the new state with the current device token, which is empty while the
                // service is disabled.
                await _userService.SendNotificationEnabled(message.Enabled, DeviceToken, SupplierToken);
            }
            catch (Exception e)
            {
                Log.Error("Failed to send notification enabled.", e);
            }
        }

        void IListener<AuthenticationStateChangedEvent>.Handle(AuthenticationStateChangedEvent message)
        {
            // Only Authenticated and None swap the connected tags; any other state leaves them as
            // they are and just resyncs.
            if (message.AuthenticationState == AuthenticationState.Authenticated)
            {
                RemoveTag("not_fb_connected");
                AddTag("fb_connected");
                
            }
            else if (message.AuthenticationState == AuthenticationState.None)
            {
                RemoveTag("fb_connected");
                AddTag("not_fb_connected");
            }
            Task.Run(() => { SyncDeviceTags(); });
        }

        void IListener<SaleEvent>.Handle(SaleEvent message)
        {
            RemoveTag("not_paid");
            AddTag("paid");
            Task.Run(() => { SyncDeviceTags(); });
        }

        void IListener<AuthenticationSessionChangedEvent>.Handle(AuthenticationSessionChangedEvent message)
        {
            // The alias is the user's database id formatted with the invariant culture, so it does
            // not depend on the device locale.
            _localAlias = message.SessionInfo.userDbId.ToString(CultureInfo.InvariantCulture);

            Task.Run(() => { SyncDeviceAlias(); });
        }

        void IListener<UserInfoLoadedEvent>.Handle(UserInfoLoadedEvent message)
        {
            SocialNetworkUserInfo socialNetworkUserInfo = _userSettings.SocialNetworkUserInfo;
            
            bool somethingChanged = false;
            
            // A missing first name becomes Player. The country comes from the social profile when
            // it is set, and otherwise from the current culture.
            string firstName = message.Response.userInfo.userFirstName ?? "Player";
            string level = message.Response.userLevel.level.ToString(CultureInfo.InvariantCulture) ;
            string country = (socialNetworkUserInfo != null && !String.IsNullOrEmpty(socialNetworkUserInfo.Country) ? socialNetworkUserInfo.Country : CultureInfo.CurrentCulture.GetCountry());

            // Each field counts as changed only when its value differs, so repeated loads with the
            // same info neither save nor sync.
            if (!_localCustomFields.ContainsKey("FirstName") || _localCustomFields["FirstName"] != firstName)
            {
                _localCustomFields["FirstName"] = firstName;
                somethingChanged = true;
            }

            if (!_localCustomFields.ContainsKey("Level") || _localCustomFields["Level"] != level)
            {
                _localCustomFields["Level"] = level;
                somethingChanged = true;
            }

            if (!_localCustomFields.ContainsKey("Country") || _localCustomFields["Country"] != country)
            {
                _localCustomFields["Country"] = country;
                somethingChanged = true;
            }

            if (somethingChanged)
            {
                // A new dictionary is stored, so later edits to _localCustomFields do not alter
                // the saved settings value.
                _userSettings.GalmeriaCustomFields = _localCustomFields.ToDictionary(p => p.Key, p => p.Value);

                Task.Run(() => { SyncDeviceCustomFields(); });
            }
        }

        void IListener<InboxRefreshEvent>.Handle(InboxRefreshEvent message)
        {
            Refresh();
        }

        void IListener<InboxShowEvent>.Handle(InboxShowEvent message)
        {
            if (_serviceEnabled)
            {
                Log.Debug("Galmeria: opening inbox");
                ShowInbox();
            }
        }

        void IListener<InboxShowPendingRichEvent>.Handle(InboxShowPendingRichEvent message)
        {
            // Refresh runs first; the pending rich message is shown only when the service is
            // enabled.
            Refresh();
            if (_serviceEnabled)
            {
                ShowPendingRichMessage();
            }
        }

        void IListener<GameResumedEvent>.Handle(GameResumedEvent message)
        {
            // Each resume refreshes the inbox, which does nothing while the service is disabled.
            Refresh();
        }
        #endregion

        private static readonly XLog.Logger Log = XLog.LogManager.Default.GetLogger(typeof(GalmeriaServiceBase).Name);
    }
}
