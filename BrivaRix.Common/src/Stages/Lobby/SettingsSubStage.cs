/*
 * Shows the settings popup as a modal stage and turns its outcome into a SettingsStageResult. When
 * the parameters ask for account restore, it opens the restore popup directly instead. Nested
 * popups are opened from async void event handlers, each stacked modally over the popup that
 * raised it: machine-management info, code entry, token request by email and the restore outcomes.
 * The popup fields are shared state, because handlers reach the latest settings, code-entry and
 * restore popups through them and Screen exposes the settings popup. Several paths call
 * CompleteStage, and every handler swallows OperationCanceledException.
 */
using System;
using BrivaRix.Common.FeaturesChecker;
using BrivaRix.Common.Managers.AccountRestoration;
using BrivaRix.Common.Screens;
using BrivaRix.Common.Screens.Popups;
using BrivaRix.Common.Screens.Popups.AccountRestore;
using Evtero;
using Slots.Common;
using Slots.Common.Authentication.Flow;
using Slots.Common.DeviceInfo;
using Slots.Common.Events;
using Slots.Common.Helpers;
using Slots.Common.Network;
using XLog;

namespace BrivaRix.Common.Stages.Lobby
{
    // ReSharper disable ConvertToLocalFunction
    public class SettingsSubStage : StageBase<SettingsSubStageParams, SettingsStageResult>
    {
        private static Logger Log = LogManager.Default.GetLogger(typeof(SettingsSubStage).Name);

        /// <summary>
        /// Copied from Parameters in OnLoad and read by OnRun to choose its path.
        /// </summary>
        private SettingsSubStageType _settingsSubStageType;
        private readonly UserSettings _userSettings;
        private readonly GameSession _gameSession;
        private readonly EventAggregator _eventAggregator;
        private readonly AccountRestorationManager _accountRestorationManager;
        private readonly ScreenFactory _screenFactory;
        private readonly RequestFacade _requestFacade;
        private readonly FeaturesChecker.FeaturesChecker _featuresChecker;
        /// <summary>
        /// These fields hold the latest instance of each popup. Handlers read the fields rather
        /// than references they captured, so they act on whichever popup was created last.
        /// </summary>
        private SettingsPopup _settingsPopup;
        private EnterCodePopup _enterCodePopup;
        private AccountRestorePopup _accountRestorePopup;

        public SettingsSubStage(
            UserSettings userSettings,
            GameSession gameSession,
            EventAggregator eventAggregator,
            AccountRestorationManager accountRestorationManager,
            ScreenFactory screenFactory,
            RequestFacade requestFacade,
            FeaturesChecker.FeaturesChecker featuresChecker)
        {
            _userSettings = userSettings;
            _gameSession = gameSession;
            _eventAggregator = eventAggregator;
            _accountRestorationManager = accountRestorationManager;
            _screenFactory = screenFactory;
            _requestFacade = requestFacade;
            _featuresChecker = featuresChecker;
        }

        protected override void OnLoad()
        {
            _settingsSubStageType = Parameters.Type;
        }

        protected override async void OnRun()
        {
            // The flag is set only after both handlers are attached, so finally never detaches
            // from a popup that was not created in this run.
            bool subsribedToEvents = false;
            try
            {
                // The restore path shows its popup over the parent screen and returns without
                // completing. The stage then completes only through the restore popup or its token
                // flow. _settingsPopup stays null on this path, so Screen returns null.
                if (_settingsSubStageType == SettingsSubStageType.AccountRestore)
                {
                    DisplayAccountRestorePopup(Parent.Screen);
                    return;
                }

                // The overlay is disposed only when this block exits, which is after the modal
                // closes and its result has been handled.
                using (Static.OverlayManager.ShowGlobalOverlay())
                {
                    _settingsPopup = await _screenFactory.SettingsPopup();
                    _settingsPopup.EnterTokenClick += SettingsPopup_OnEnterTokenClick;
                    _settingsPopup.FreeUpStorageInfoClick += SettingsPopup_FreeUpStorageInfoClick;
                    subsribedToEvents = true;

                    bool machineManagementEnabled = _featuresChecker.IsEnabled(FeatureType.MachineManagement);

                    // Sound changes are written through the callback as soon as the user toggles
                    // them, while notifications are applied only from the final result below.
                    // userDbId falls back to 0 when there is no session info. The restore option
                    // requires both authentication and an enabled restoration manager.
                    _settingsPopup.ApplySettings(_userSettings.SoundsEnabled, enabled => { _userSettings.SoundsEnabled = enabled; },
                    _userSettings.NotificationsEnabled,
                    _gameSession.AuthenticationState == AuthenticationState.Authenticated,
                    _userSettings.SocialNetworkUserInfo,
                    _gameSession.FacebookRewardCoins,
                    _gameSession.SessionInfo?.userDbId ?? 0,
                    _gameSession.AuthenticationState == AuthenticationState.Authenticated && _accountRestorationManager.IsEnabled,
                    machineManagementEnabled);

                    var popupResult = await Parent.Screen.ShowModal(_settingsPopup, CancellationToken, 0.85f);

                    // The setting is written and the change event sent only when the value
                    // actually differs. The send is started without waiting for it.
                    if (_userSettings.NotificationsEnabled != popupResult.NotificationsOn)
                    {
                        _userSettings.NotificationsEnabled = popupResult.NotificationsOn;
                        _eventAggregator.SendMessageAsync(new NotificationsEnabledChangedEvent(popupResult.NotificationsOn));
                    }

                    // Completion uses the result type that the settings popup closed with.
                    CompleteStage(new SettingsStageResult(popupResult.ResultType));
                }
            }
            catch (OperationCanceledException)
            {
                // if was canceled, don't need to do anything
            }
            finally
            {
                if (subsribedToEvents)
                {
                    _settingsPopup.EnterTokenClick -= SettingsPopup_OnEnterTokenClick;
                    _settingsPopup.FreeUpStorageInfoClick -= SettingsPopup_FreeUpStorageInfoClick;
                }
            }
        }

        /// <summary>
        /// Shows the info popup modally over the settings popup. It has no effect on the stage
        /// result.
        /// </summary>
        private async void SettingsPopup_FreeUpStorageInfoClick()
        {
            try
            {
                var popup = await _screenFactory.MachineManagementInfoPopup();
                await _settingsPopup.ShowModal(popup, CancellationToken);
            }
            catch (OperationCanceledException) { }
        }

        /// <summary>
        /// Opens the code-entry popup over the settings popup. Only a ReloginUsingSocialNetwork
        /// result completes the stage, mapped to ConnectToFacebook. Any other result returns the
        /// user to the settings popup. Code submissions are handled by
        /// EnterCodePopup_OnEnterCodeClick while the handlers are attached.
        /// </summary>
        private async void SettingsPopup_OnEnterTokenClick()
        {
            bool subscribedToEvents = false;
            try
            {
                _enterCodePopup = await _screenFactory.EnterCodePopup();
                _enterCodePopup.EnterTokenClick += EnterCodePopup_OnEnterCodeClick;
                _enterCodePopup.KeepYourCoinsClick += EnterCodePopup_OnKeepYourCoinsClick;
                subscribedToEvents = true;

                var popupResult = await _settingsPopup.ShowModal(_enterCodePopup, CancellationToken);

                if (popupResult == AccountRestorePopupResult.ReloginUsingSocialNetwork)
                {
                    CompleteStage(new SettingsStageResult(SettingsPopupResultType.ConnectToFacebook));
                }
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                if (subscribedToEvents)
                {
                    _enterCodePopup.EnterTokenClick -= EnterCodePopup_OnEnterCodeClick;
                    _enterCodePopup.KeepYourCoinsClick -= EnterCodePopup_OnKeepYourCoinsClick;
                }
            }
        }

        /// <summary>
        /// The restore popup is stacked over the settings popup, not over the code-entry popup that
        /// raised this click.
        /// </summary>
        private void EnterCodePopup_OnKeepYourCoinsClick()
        {
            DisplayAccountRestorePopup(_settingsPopup);
        }

        /// <summary>
        /// Refreshes the restoration cooldown before showing the popup over viewContext. Here only
        /// a ReloginUsingSocialNetwork result completes the stage; a successfully sent token
        /// completes it from AccountRestorePopup_OnSendTokenClick.
        /// </summary>
        private async void DisplayAccountRestorePopup(IViewContext viewContext)
        {
            bool subscribedToEvents = false;
            try
            {
                _accountRestorePopup = await _screenFactory.AccountRestorePopup();
                _accountRestorePopup.SendTokenClick += AccountRestorePopup_OnSendTokenClick;
                subscribedToEvents = true;

                _accountRestorationManager.RefreshCooldown();

                var popupResult = await viewContext.ShowModal(_accountRestorePopup, CancellationToken, 0.85f);
                if (popupResult == AccountRestorePopupResult.ReloginUsingSocialNetwork)
                {
                    CompleteStage(new SettingsStageResult(SettingsPopupResultType.ConnectToFacebook));
                }
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                if (subscribedToEvents)
                {
                    _accountRestorePopup.SendTokenClick -= AccountRestorePopup_OnSendTokenClick;
                }
            }
        }

        private async void AccountRestorePopup_OnSendTokenClick(string email)
        {
            try
            {
                using (Static.OverlayManager.ShowGlobalOverlay())
                {
                    // SafeCall runs the send with the restore popup as its context. When it
                    // reports no success, this handler does nothing more and the restore popup
                    // stays open.
                    var sendTokenResult = await _requestFacade.SafeCall(() =>
                    {
                        return _accountRestorationManager.SendTokenToEmailAsync(email);
                    }, _accountRestorePopup);

                    if (sendTokenResult.Success)
                    {
                        // An invalid email keeps the user in the restore popup instead of
                        // completing the stage.
                        if (sendTokenResult.Result == SendTokenResult.InvalidEmail)
                        {
                            _accountRestorePopup.NotifyInvalidToken();
                            return;
                        }

                        // The email is trimmed only for display, because the value already passed
                        // to SendTokenToEmailAsync was not trimmed. The stage completes with Close
                        // after the confirmation popup closes.
                        var popup = await _screenFactory.TokenSentPopup();
                        popup.Email = email.Trim();
                        await _accountRestorePopup.ShowModal(popup, CancellationToken);

                        CompleteStage(new SettingsStageResult(SettingsPopupResultType.Close));
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        private async void EnterCodePopup_OnEnterCodeClick(string token)
        {
            try
            {
                using (Static.OverlayManager.ShowGlobalOverlay())
                {
                    var restoreResult = await _requestFacade.SafeCall(() =>
                    {
                        return _accountRestorationManager.RestoreAccount(token);
                    }, _enterCodePopup);

                    if (restoreResult.Success)
                    {
                        // Only Success completes the stage. Invalid, Expired, SameDevice and
                        // WasUsed leave the code-entry popup open for another try, and the last
                        // three first show an explanatory popup. An unlisted value throws
                        // ArgumentOutOfRangeException, which the catch below does not handle.
                        switch (restoreResult.Result)
                        {
                            case AccountRestoreResult.Success:
                                // The cooldown is refreshed and AccountWasRestored is set before
                                // the success popup appears, so both hold even if that popup is
                                // cancelled.
                                _accountRestorationManager.RefreshCooldown();

                                _userSettings.AccountWasRestored = true;
                                var popup = await _screenFactory.AccountSuccessfullyRestoredPopup();
                                await _enterCodePopup.ShowModal(popup, CancellationToken);

                                CompleteStage(new SettingsStageResult(SettingsPopupResultType.AccountRestore));
                                break;

                            case AccountRestoreResult.Invalid:
                                _enterCodePopup.NotifyInvalidToken();
                                break;

                            case AccountRestoreResult.Expired:
                                var expiredTokenPopup = await _screenFactory.RestorationTokenExpired();
                                await _enterCodePopup.ShowModal(expiredTokenPopup, CancellationToken);
                                break;

                            case AccountRestoreResult.SameDevice:
                                var sameDeviceTokenPopup = await _screenFactory.RestorationTokenSameDevice();
                                await _enterCodePopup.ShowModal(sameDeviceTokenPopup, CancellationToken);
                                break;

                            case AccountRestoreResult.WasUsed:
                                var usedTokenPopup = await _screenFactory.RestorationTokenWasAlreadyUsed();
                                await _enterCodePopup.ShowModal(usedTokenPopup, CancellationToken);
                                break;

                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    }
                }
            }
            catch (OperationCanceledException) { }
        }

        /// <summary>
        /// Null until OnRun has created the settings popup, and it stays null on the account
        /// restore path.
        /// </summary>
        public override IViewContext Screen { get { return _settingsPopup; } }
    }
}
