/*
 * Follows the player's loyalty tier through the reward widget. Initialize asks the widget for the
 * first status. After that, each widget data update replaces the cached status and is passed on
 * through StatusUpdate. Purchases and level-ups only ask the widget to refresh, and a purchase
 * also sets a flag that ShowDelayedPopup consumes once. While IsEnabled is false, the queries
 * return false, Bronze or zero, and no popup opens.
 */
using System;
using System.Threading.Tasks;
using BrivaRix.Common.FeaturesChecker;
using BrivaRix.Common.Screens.Popups.TotalRewardSocial;
using BrivaRix.Common.Stages;
using Slots.Common;
using Slots.Common.Config;
using Slots.Common.DeviceInfo;
using XLog;

namespace BrivaRix.Common.Managers.TotalRewardSocial
{
    /// <summary>
    /// The loyalty tier feature: starts the reward widget for the signed-in player, follows its
    /// status and converts purchases and level-ups into status points. Off while the TRS feature
    /// is off or the widget failed to start.
    /// </summary>
    public class TrsController : ITrsController
    {
        private static readonly Logger Log = LogManager.Default.GetLogger(typeof(TrsController).Name);

        /// <summary>
        /// Storage key for the last welcome popup shown, stored as the int value of PopupType. When
        /// the key is absent, the value counts as None.
        /// </summary>
        private const string WelcomePopupShownKey = "TrsWelcomePopupShown";

        private readonly IOneRewardWidget _widget;
        private readonly IFeaturesChecker _featuresChecker;
        private readonly GameSession _gameSession;
        private readonly DynamicConfig _dynamicConfig;
        private readonly IKeyValueStorage _storage;
        private readonly IScreenFactory _screenFactory;
        private readonly IStageManager _stageManager;

        /// <summary>
        /// Last status from the widget. It is null before Initialize finishes or after Initialize
        /// fails, and that keeps IsEnabled false.
        /// </summary>
        private TrsStatus _status;
        /// <summary>
        /// Set by a purchase and cleared by the first ShowDelayedPopup call that sees it, so one
        /// purchase gives at most one points popup.
        /// </summary>
        private bool _showPointsAfterPurchase;

        public TrsController(IOneRewardWidget widget, IFeaturesChecker featuresChecker, GameSession gameSession,
            DynamicConfig dynamicConfig, IKeyValueStorage storage, IScreenFactory screenFactory, IStageManager stageManager)
        {
            _widget = widget;
            _featuresChecker = featuresChecker;
            _gameSession = gameSession;
            _dynamicConfig = dynamicConfig;
            _storage = storage;
            _screenFactory = screenFactory;
            _stageManager = stageManager;

            // A status change only requests fresh data. The new status reaches this class through
            // DataUpdated and OnDataUpdated.
            _widget.StatusChanged += () => _widget.RefreshData();
            _widget.DataUpdated += OnDataUpdated;
        }

        /// <summary>
        /// Both events start with an empty handler, so they can be raised without a null check.
        /// </summary>
        public event Action Initialized = () => { };

        public event Action<TrsStatusType?> StatusUpdate = s => { };

        public bool IsEnabled
        {
            // Needs three things at once: the feature switch, a status from the widget, and the
            // widget's own Enabled flag.
            get { return IsFeatureEnabled && _status != null && _status.Enabled; }
        }

        public bool IsFeatureEnabled
        {
            get { return _featuresChecker.IsEnabled(FeatureType.TRS); }
        }

        public TrsStatusType CurrentStatus
        {
            get { return _status != null ? _status.Status : TrsStatusType.Bronze; }
        }

        /// <summary>
        /// Starts the widget without waiting for it; Initialized is raised once it answers.
        /// </summary>
        public async void Initialize()
        {
            // Without the feature or a session, nothing starts and Initialized is never raised.
            if (!IsFeatureEnabled || _gameSession.SessionInfo == null)
            {
                return;
            }

            try
            {
                _status = await _widget.InitializeAsync(_dynamicConfig.GetValueAsString("trs:url"), _dynamicConfig.GetValueAsString("trs:app_key"),
                    _gameSession.SessionInfo.userDbId.ToString(), _gameSession.SessionInfo.sessionId, "USD");
            }
            catch (Exception ex)
            {
                Log.Warn("Reward widget did not start", ex);
                // A failed start leaves the controller disabled until a later data update brings a
                // status.
                _status = null;
            }

            Initialized();
            // Listeners receive null when the tier is not usable, and the current tier otherwise.
            StatusUpdate(IsEnabled ? CurrentStatus : null);
        }

        private void OnDataUpdated()
        {
            var status = _widget.CurrentStatus;
            // Updates without a status are ignored, and the last known status is kept.
            if (status == null)
            {
                return;
            }
            _status = status;
            StatusUpdate(CurrentStatus);
        }

        public Task OpenTrsNativePopup()
        {
            if (IsEnabled)
            {
                _widget.OpenPopup();
            }
            return Task.FromResult(true);
        }

        /// <summary>
        /// The points-gained popup after a purchase, once the purchase popup has closed.
        /// </summary>
        public async Task ShowDelayedPopup()
        {
            if (!_showPointsAfterPurchase || !IsEnabled)
            {
                return;
            }
            // The flag is cleared before the awaits, so a second call made while the popup loads
            // returns early.
            _showPointsAfterPurchase = false;

            var popup = await _screenFactory.TotalRewardPopup();
            await _stageManager.CurrentStage.Screen.ShowModal(popup);
        }

        /// <summary>
        /// The first-session welcome, then in the next session the second-session one; the
        /// benefits button opens the widget's own popup.
        /// </summary>
        public async Task RequestWelcomePopup()
        {
            // Example: with nothing stored the value is None, so the existing-user welcome is
            // shown and FirstSession is stored. The next call stores SecondSession and shows the
            // second-session popup. Every call after that returns at once.
            var shown = (PopupType)_storage.Get(WelcomePopupShownKey, (int)PopupType.None);
            if (!IsEnabled || shown == PopupType.SecondSession)
            {
                return;
            }
            // The new state is saved before the popup loads, so a popup that fails or is dismissed
            // is not offered again.
            _storage.Put(WelcomePopupShownKey, (int)(shown == PopupType.None ? PopupType.FirstSession : PopupType.SecondSession));

            TrsWelcomePopupBase popup = shown == PopupType.None
                ? await _screenFactory.TotalRewardForExistingUserWelcomePopup()
                : await _screenFactory.TotalRewardForNewUserSecondSessionWelcomePopup();
            popup.Init(CurrentStatus, _gameSession.UserInfo != null ? _gameSession.UserInfo.userFirstName : null);
            // A true result from the modal opens the widget's own popup.
            if (await _stageManager.CurrentStage.Screen.ShowModal(popup))
            {
                await OpenTrsNativePopup();
            }
        }

        public int GetStatusPointsAmountForPurchase(double amount)
        {
            return IsEnabled ? _widget.GetStatusPointsForAmount(amount) : 0;
        }

        public int GetStatusPointsForLevelup()
        {
            // IsEnabled is false whenever _status is null, so the status is read only when it is
            // present.
            return IsEnabled ? _status.LevelUpStatusPoints : 0;
        }

        public void HandleLevelUp()
        {
            if (IsEnabled)
            {
                _widget.RefreshData();
            }
        }

        public void HandleSuccessfullPurchase()
        {
            if (IsEnabled)
            {
                // The flag is set before the refresh, so the points popup stays pending whatever
                // the refresh later reports.
                _showPointsAfterPurchase = true;
                _widget.RefreshData();
            }
        }
    }
}
