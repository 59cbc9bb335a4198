/*
 * Handles account restoration: emailing a restore token, redeeming a token, and reminding eligible
 * players through the settings sub-stage. IsEnabled, and therefore the reminder, depends on the
 * AccountRestoration status held by FeaturesChecker, so statuses should be loaded first. Reminder
 * timing lives in UserSettings: RefreshCooldown writes two next-display dates, and
 * TryDisplayReminder picks one depending on whether a token was already sent. Exceptions from
 * sending a token propagate, while restore errors are mapped to result values.
 */
namespace BrivaRix.Common.Managers.AccountRestoration
{
    using System;
    using System.Globalization;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;

    using BrivaRix.Common.FeaturesChecker;
    using BrivaRix.Common.Stages;
    using BrivaRix.Common.Stages.Lobby;

    using Slots.Common;
    using Slots.Common.Authentication;
    using Slots.Common.Authentication.Flow;
    using Slots.Common.Config;
    using Slots.Common.DeviceInfo;
    using Slots.Common.Exceptions;

    using XLog;
    public class AccountRestorationManager
    {
        private static readonly Logger Log = LogManager.Default.GetLogger(typeof(AccountRestorationManager).Name);
        private readonly FeaturesChecker _featuresChecker;
        private readonly UserService _userService;
        private readonly UserSettings _userSettings;
        private readonly DynamicConfig _dynamicConfig;
        private readonly GameSession _gameSession;
        private readonly IStageManager _stageManager;

        private readonly Regex _emailValidationRegex = new Regex(@"^[\w\.\-]+@[\w\-]+(?:\.\w+)*");
        /// <summary>
        /// Players below level 4 never see the reminder.
        /// </summary>
        private const int MinLevelForReminder = 4;

        public AccountRestorationManager(
            FeaturesChecker featuresChecker,
            UserService userService,
            UserSettings userSettings,
            DynamicConfig dynamicConfig,
            GameSession gameSession,
            IStageManager stageManager)
        {
            this._featuresChecker = featuresChecker;
            this._userService = userService;
            this._userSettings = userSettings;
            this._dynamicConfig = dynamicConfig;
            this._gameSession = gameSession;
            this._stageManager = stageManager;
        }

        public bool IsEnabled
        {
            get
            {
                return this._featuresChecker.IsEnabled(FeatureType.AccountRestoration);
            }
        }

        public async Task<SendTokenResult> SendTokenToEmailAsync(string email)
        {
            // Null, empty or whitespace input is rejected before trimming; the trimmed value is
            // what gets matched and sent.
            if (string.IsNullOrWhiteSpace(email))
            {
                return SendTokenResult.InvalidEmail;
            }
            email = email.Trim();
            if (!this._emailValidationRegex.IsMatch(email))
            {
                return SendTokenResult.InvalidEmail;
            }

            await this._userService.SendRequestForToken(email);

            // Success means the request call completed; exceptions from the service are not caught
            // here.
            return SendTokenResult.Success;
        }

        public async Task<AccountRestoreResult> RestoreAccount(string token)
        {
            if (string.IsNullOrWhiteSpace(token))
            {
                return AccountRestoreResult.Invalid;
            }

            try
            {
                var response = await this._userService.RestoreAccount(token);
                // The restored id is stored in user settings only when the service call succeeds.
                this._userSettings.RestoredUserId = response.restoredUserId;
                return AccountRestoreResult.Success;
            }
            catch (ApiRequestException e)
            {
                var errorCode = e.ErrorCode;
                AccountRestoreResult resultCode;
                // Server error codes map to results. For example, -54 gives Expired, and any code
                // not listed falls back to Invalid, as -57 does.
                switch (errorCode)
                {
                    case -57:
                        resultCode = AccountRestoreResult.Invalid;
                        break;
                    case -54:
                        resultCode = AccountRestoreResult.Expired;
                        break;
                    case -58:
                        resultCode = AccountRestoreResult.SameDevice;
                        break;
                    case -56:
                        resultCode = AccountRestoreResult.WasUsed;
                        break;
                    default:
                        resultCode = AccountRestoreResult.Invalid;
                        break;
                }
                Log.Warn("Account restore failed with code: " + resultCode, e);
                return resultCode;
            }
        }

        public async Task<bool> TryDisplayReminder()
        {
            try
            {
                // The reminder is shown only when the feature is enabled, the player is
                // authenticated and the player is at least at the minimum level.
                if (!this.IsEnabled ||
                    this._gameSession.AuthenticationState == AuthenticationState.NotAuthenticated ||
                    this._gameSession.CurrentLevel < MinLevelForReminder)
                {
                    return false;
                }
                // Players who already requested a token follow the date set from
                // "accountrestore:cooldown"; others follow the new-user date.
                var date = this._userSettings.IsSentRestorationToken
                        ? this._userSettings.DisplayAccountRestoreReminderDate
                        : this._userSettings.DisplayAccountRestoreReminderForNewUserDate;

                // Compared against local time, matching the DateTime.Now used in RefreshCooldown.
                if (date > DateTime.Now)
                {
                    return false;
                }

                Log.Debug(string.Format("About to display Account restoration reminder (cooldown: {0})", date));
                // Without an IReloginable current stage, nothing is shown and the method returns
                // false.
                var reloginableStage = this._stageManager.CurrentStage as IReloginable;
                if (reloginableStage != null)
                {
                    var subStage = this._stageManager.Factory.SettingsSubStage();
                    var stageResult = await this._stageManager.CurrentStage.ShowSubStage<SettingsSubStageParams, SettingsStageResult>(subStage, new SettingsSubStageParams(SettingsSubStageType.AccountRestore));
                    // The ConnectToFacebook choice triggers a relogin in social network mode;
                    // every result still returns true.
                    if (stageResult.Result == Screens.Popups.SettingsPopupResultType.ConnectToFacebook)
                    {
                        await reloginableStage.ReloginInSocialNetworkMode();
                    }
                    return true;
                }
            }
            catch (OperationCanceledException)
            {
            }
            // A cancelled sub-stage or relogin also ends here with false.
            return false;
        }

        /// <summary>
        /// Sets both next-display dates from config: the new-user value in hours with a default of
        /// 4, and the regular value in days with a default of 30. Values parse with the invariant
        /// culture, so a regular cooldown of "1.5" means 36 hours. A missing or unparsable value
        /// falls back to its default.
        /// </summary>
        public void RefreshCooldown()
        {
            double cooldownForNewUser;
            if (!double.TryParse(this._dynamicConfig.GetValueAsString("accountrestore:cooldown_for_new_users"), NumberStyles.Any, CultureInfo.InvariantCulture, out cooldownForNewUser))
            {
                cooldownForNewUser = 4;
            }

            double cooldown;
            if (!double.TryParse(this._dynamicConfig.GetValueAsString("accountrestore:cooldown"), NumberStyles.Any, CultureInfo.InvariantCulture, out cooldown))
            {
                cooldown = 30;
            }

            this._userSettings.DisplayAccountRestoreReminderDate = DateTime.Now.AddDays(cooldown);
            this._userSettings.DisplayAccountRestoreReminderForNewUserDate = DateTime.Now.AddHours(cooldownForNewUser);
        }
    }
}
