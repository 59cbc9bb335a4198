/*
 * Runs the pre-lobby stage: it clears existing components, shows a login screen, prepares config
 * and settings, logs the user in, preloads data with progress, and then completes with a success
 * or failure result. OnLoad builds the screen and OnRun does the asynchronous work, so OnRun
 * relies on _loginScreen and Screen already existing. Login picks a flow from the open mode and
 * then handles credential choice, account merge and update popups in that order. The params and
 * result types carry the preloader and an optional StageTargetPath, and LoopHelper retries a task
 * while it throws a chosen exception type.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using BrivaRix.Common.Managers;
using BrivaRix.Common.Screens;
using BrivaRix.Common.Stages.Lobby;
using Evtero;
using Slots.Common;
using Slots.Common.Analytics;
using Slots.Common.Analytics.EventStreaming;
using Slots.Common.Authentication.Flow;
using Slots.Common.Authentication.Model;
using Slots.Common.Authentication.SocialNetwork;
using Slots.Common.Config;
using Slots.Common.DeviceInfo;
using Slots.Common.Events;
using Slots.Common.Lobby;
using Slots.Common.Lobby.Model.Games;
using XLog;
using System.Collections.Generic;
using Autofac;
using BrivaRix.Common.Managers.Gifts;
using BrivaRix.Common.Screens.Popups;
using BrivaRix.Common.Screens.Popups.Merge;
using Slots.Common.Network;
using Analytics = Slots.Common.Analytics;

namespace BrivaRix.Common.Stages.PreLobby
{   
    public class PreLobbyStage : StageBase<PreLobbyStageParams, StageResultBase>
    {
        private readonly Slots.Common.DeviceInfo.IDeviceInfo _deviceInfo;
        private readonly GoldenRoomManager _goldenRoomManager;
        private readonly DeviceSpaceController _deviceSpaceController;
        private readonly AuthenticationFlowFacade _authFacade;
        private readonly IApplicationMarketplace _applicationMarketplace;
        private readonly RequestFacade _requestFacade;
        private readonly ScreenFactory _screenFactory;
        private readonly IComponentManager _componentManager;
        private readonly DynamicConfig _dynamicConfig;
        private readonly UserSettings _userSettings;
        private readonly ILateInitializer _initializer;
        /// <summary>
        /// Named _gitManager but holds the GiftManager; OnLoad uses it only to reset friends.
        /// </summary>
        private readonly GiftManager _gitManager;
        /// <summary>
        /// Created in OnLoad and not readonly, because the stage builds it after construction; it
        /// stays null until then.
        /// </summary>
        private LoginScreen _loginScreen;
        private readonly Slots.Common.Lobby.PersonalOffersTriggersScheduler _personalOffersTriggersScheduler;
        private readonly Slots.Common.Lobby.PersonalOffersService _personalOffersService;
        private readonly GlobalClientSettings _globalClientSettings;
        private readonly Slots.Common.RemoteAssets.FeaturesUpdater _featuresUpdater;
        private readonly IEventAggregator _eventAggregator;

        public PreLobbyStage(GoldenRoomManager goldenRoomManager, DeviceSpaceController deviceSpaceController,
            AuthenticationFlowFacade authFacade, IApplicationMarketplace applicationMarketplace,
            RequestFacade requestFacade, ScreenFactory screenFactory, IComponentManager componentManager, DynamicConfig dynamicConfig,
            UserSettings userSettings, ILateInitializer initializer, GiftManager gitManager,
            Slots.Common.Lobby.PersonalOffersTriggersScheduler personalOffersTriggersScheduler, Slots.Common.Lobby.PersonalOffersService personalOffersService,
             GlobalClientSettings globalClientSettings,
            Slots.Common.RemoteAssets.FeaturesUpdater featuresUpdater, IEventAggregator eventAggregator)
        {
            _goldenRoomManager = goldenRoomManager;
            _deviceSpaceController = deviceSpaceController;
            _authFacade = authFacade;
            _applicationMarketplace = applicationMarketplace;
            _requestFacade = requestFacade;
            _screenFactory = screenFactory;
            _componentManager = componentManager;
            _dynamicConfig = dynamicConfig;
            _userSettings = userSettings;
            _initializer = initializer;
            _gitManager = gitManager;
            _personalOffersTriggersScheduler = personalOffersTriggersScheduler;
            _personalOffersService = personalOffersService;
            _globalClientSettings = globalClientSettings;
            _featuresUpdater = featuresUpdater;
            _eventAggregator = eventAggregator;
        }

        /// <summary>
        /// Takes the login screen out of the component manager before disposing it, so the manager
        /// never keeps a disposed component.
        /// </summary>
        protected override void OnUnload()
        {
            _componentManager.Remove(_loginScreen);
            _loginScreen.Dispose();
        }

        public override void Update(GameTime time)
        {
            base.Update(time);
            
            // Update can run before OnLoad has created the screen, so the call is guarded.
            if (_loginScreen != null)
                _loginScreen.Update(time);
        }

        /// <summary>
        /// Serves as the view for modal popups and for request retries in Login and TryLoginAsync.
        /// </summary>
        public override IViewContext Screen { get { return _loginScreen; } }

        protected override void OnLoad()
        {
            // Clears whatever the previous stage left on screen, then resets offer and friend
            // state so none of it carries over into a new session.
            RemoveAllVisibleItems();
            _personalOffersTriggersScheduler.Reset();
            _personalOffersService.Reset();
            _gitManager.ResetFriends();

            _loginScreen = _screenFactory.LoginScreen();
            _componentManager.Add(_loginScreen);

            Analytics.Analytics.Instance.AppStarted();
            Analytics.Analytics.Instance.ReportUserAgent();
            // Crash traces gathered by the handler are reported as exceptions with a fixed prefix,
            // one event per trace.
            var traces = Slots.Common.Analytics.GoogleAnalyticsCrashHandler.GetTraces();
            foreach (var trace in traces)
            {
                Analytics.Analytics.Instance.ExceptionOccured("AFTER GAME DISPOSED. " + trace);
            }

            Analytics.Analytics.Instance.ReportUserAgent();
            Analytics.Analytics.Instance.ScreenShown("Login");
        }

        private void RemoveAllVisibleItems()
        {
            // Pops components off the top until RemoveTop returns null, which is how an empty
            // stack shows; with three components the loop runs four times.
            bool noElements = false;
            do
            {
                IGameComponent gameComponent = _componentManager.RemoveTop();
                if (gameComponent == null)
                {
                    noElements = true;
                }
            } while (!noElements);
        }

        private async Task MakeServerSelection()
        {
            _dynamicConfig.StageName = "Prod";
        }

        /// <summary>
        /// async void, so no caller sees its exceptions; every outcome has to be handled here by
        /// completing the stage or by returning.
        /// </summary>
        protected override async void OnRun()
        {
            try
            {
                // Setup runs strictly in sequence: a free space check, stage name selection, event
                // stream config, then global client settings, before the late initializer and
                // login.
                await _deviceSpaceController.EnsureDeviceHasEnoughFreeSpace(Screen, CancellationToken);
                await MakeServerSelection();
                await EventStream.LoadConfig();
                await _globalClientSettings.Initialize();

                _initializer.Initialize();

                _eventAggregator.SendMessageAsync<GameLaunchEvent>();

                Log.Info("Loggin in ...");
                var loginResult = await Login();

                // Login is finished at this point, so the screen moves to loading and the bar
                // starts at 40%.
                _loginScreen.SwitchToState(LoginScreen.State.Loading);

                Log.Info("Loading user data ...");
                _loginScreen.Advance(0.4f);

                // Checked before preloading so that a cancelled stage does no preload work.
                CancellationToken.ThrowIfCancellationRequested();

                // Preload progress p fills the remaining 60% of the bar: p = 0 shows 0.4, p = 0.5
                // shows 0.7, and p = 1 shows 1.0.
                await Parameters.Preloader.PreloadAsync(_loginScreen,
                    new Progress<float>(p => _loginScreen.Advance(0.4f + (0.6f * p))));
                
                _featuresUpdater.InitFeatures();
                _featuresUpdater.UpdateFeatures();
                
                _loginScreen.Advance(1f);

                // Runs only on the success path, just before the result that hands off to the next
                // stage.
                _goldenRoomManager.HandleLobbyOpen();
                // The Coins value copied from the credential prompt becomes FacebookReward here.
                CompleteStage(new PreLobbyStageResult(Parameters)
                {
                    IsNewUser = loginResult.IsNewUser,
                    IsReturningUser = loginResult.IsReturningUser,
                    FacebookReward = loginResult.Coins
                });
            }
            catch (OperationCanceledException)
            {
                // Cancellation ends the stage without a result, unlike other errors.
                return;
            }
            catch (Exception exception)
            {
                // Any other failure, including NotSupportedException from Login, gives a
                // PrelobbyFailedStageResult that holds the original parameters.
                Log.Error("Error during Processing PrelobbyStage", exception);
                CompleteStage(new PrelobbyFailedStageResult(Parameters));
            }
        }

        public async Task<SuccessfullLoginResult> Login()
        {
            // The default is a credential prompt, so a swallowed auth or cancel exception, or an
            // open mode with no case, still ends up at the login prompt.
            LoginFlowResult flowResult = new ChooseCredentialsResult();
            try
            {
                switch (Parameters.OpenModeType)
                {
                    case PreLobbyStageParams.OpenMode.ApplicationStart:
                        {
                            // The local function passes a fresh-call factory to
                            // CallAndRepeatWhileFails rather than a task that has already started.
                            Task<LoginFlowResult> loginTask() => _authFacade.PreLoginFlowAsync();

                            flowResult = await _requestFacade.CallAndRepeatWhileFails(loginTask, Screen);
                            break;
                        }
                    case PreLobbyStageParams.OpenMode.ForceSocialNetworkLogin:
                        {
                            // Forced social login goes directly to CredentialType.Facebook with no
                            // prompt.
                            Task<LoginFlowResult> loginTask() => _authFacade.LoginWithAsync(CredentialType.Facebook);

                            flowResult = await _requestFacade.CallAndRepeatWhileFails(loginTask, Screen);
                            break;
                        }
                }
            }
            catch (AuthenticationFlowException){ }
            catch (OperationCanceledException) { }

            // choose credentials
            var isReturning = false;
            if (flowResult is ChooseCredentialsResult asChooseCredentialsResult)
            {
                isReturning = asChooseCredentialsResult.IsReturningUser;
                // TryLoginAsync is run again after each AuthenticationFlowException, so the user
                // is prompted again after every failed attempt; other exceptions escape.
                flowResult = await LoopHelper.RepeatWhile<AuthenticationFlowException, LoginFlowResult>(() => TryLoginAsync(asChooseCredentialsResult));
            }

            // merge
            if (flowResult is MergeFlowResult mergeFlowResult)
            {
                await ProcessMerge(mergeFlowResult);
                // A handled merge is treated as a normal login, and the server response is kept
                // for the errorCode check below.
                flowResult = new SuccessfullLoginResult(AuthenticationState.LoggedIn) { Response = flowResult.Response };
            }

            // update popup
            if (flowResult is ClientOutOfDateResult)
            {
                Analytics.Analytics.Instance.ClientOutOfDate();
                // When an update is required, the force-update popup is shown again every time it
                // closes, so Login never returns from here.
                if (((ClientOutOfDateResult)flowResult).UpdateIsRequired)
                {
                    while (true)
                    {
                        var popup = await _screenFactory.AppForceUpdatePopup();
                        await ShowUpdatePopup(popup);
                    }
                }
            }

            // A response errorCode of 1 shows the soft update popup once, and the flow then
            // continues.
            if (flowResult.Response?.errorCode == 1)
            {
                var popup = await _screenFactory.AppSoftUpdatePopup();
                await ShowUpdatePopup(popup);
            }

            if (flowResult is SuccessfullLoginResult loginResult)
            {
                // The returning flag is true if either the login result or the earlier credential
                // prompt reported it.
                loginResult.IsReturningUser = loginResult.IsReturningUser || isReturning;

                return loginResult;
            }

            // Any flow type not turned into a SuccessfullLoginResult above ends up here.
            throw new NotSupportedException($"Flow {flowResult.GetType()} is not supported");
        }

        private async Task ShowUpdatePopup(IPopup<bool> popup)
        {
            // CancellationToken.None lets the popup outlive cancellation of the stage; the
            // marketplace page opens only when the popup returns true.
            var result = await Screen.ShowModal(popup, CancellationToken.None);
            if (result)
                _applicationMarketplace.OpenUpdatePage();
        }

        private async Task ProcessMerge(MergeFlowResult mergeInfo)
        {
            MergePopupResult mergePopupResult;

            if (mergeInfo.MergeLimitReached)
            {
                // The merge limit popup is shown at most once per social-network user id; the flag
                // is set before the popup appears.
                if (_userSettings.HasSeenMergeLimit(_userSettings.SocialNetworkUserInfo.Id))
                    return;

                _userSettings.SetMergeLimitSeen(_userSettings.SocialNetworkUserInfo.Id);

                var popup = await _screenFactory.MergeLimitReachedPopup();
                await Screen.ShowModal(popup);
                return;
            }

            // With no merge available, login goes on without merging or showing a popup.
            if (!mergeInfo.IsMergeAvailable)
                return;

            // Near-zero experience merges automatically: 0 or 0.000001 skip the popup, while 5
            // shows it.
            if (Math.Abs(mergeInfo.MergeResultInfo.experience) < 1e-05)
            {
                mergePopupResult = MergePopupResult.Merge;
            }
            else
            {
                MergeOldUserPopup popup;
                // The overlay covers only the loading and setup of the popup, because it is
                // disposed before ShowModal runs.
                using (Static.OverlayManager.ShowGlobalOverlay())
                {
                    popup = await _screenFactory.MergeOldUserPopup;
                    popup.WithOptions(
                        mergeInfo.SnUserInfo.GetFistName(), mergeInfo.MergeResultInfo.displayAvailableMerges,
                        mergeInfo.MergeResultInfo.availableMerges);
                }
                mergePopupResult = await Screen.ShowModal(popup);
            }

            switch (mergePopupResult)
            {
                case MergePopupResult.LoginWithoutMerge:
                    break;

                case MergePopupResult.Merge:
                    await _authFacade.MergeAsync();
                    break;

                // Only LoginWithoutMerge and Merge are handled; any other popup result throws.
                default:
                    throw new NotSupportedException();
            }
        }

        private async Task<LoginFlowResult> TryLoginAsync(ChooseCredentialsResult asChooseCredentialsResult)
        {
            // The prompt shows the coin amount from the choose-credentials result and returns the
            // credential type the user picked.
            var credentialType = await _loginScreen.LoginPromt(asChooseCredentialsResult.Coins);

            _loginScreen.SwitchToState(LoginScreen.State.Loading);

            if (credentialType == CredentialType.Anonymous)
            {
                // Anonymous login needs a stored GUID, so a new one is generated when the stored
                // value is null, whitespace or equal to Guid.Empty's string.
                if (_userSettings.AuthenticationGuid == Guid.Empty.ToString() || string.IsNullOrWhiteSpace(_userSettings.AuthenticationGuid))
                {
                    _userSettings.AuthenticationGuid = Guid.NewGuid().ToString();
                }
            }
            Task<LoginFlowResult> performLogin() => _authFacade.LoginWithAsync(credentialType);
            var loginResult = await _requestFacade.CallAndRepeatWhileFails(performLogin, Screen);
            // The coins shown at the prompt are copied onto the login result so they reach the
            // stage result.
            loginResult.Coins = asChooseCredentialsResult.Coins;
            return loginResult;
        }

        private static Logger Log = LogManager.Default.GetLogger(typeof(PreLobbyStage).Name);
    }

    public class PreLobbyStageParams : StageParamsBase
    {
        public enum OpenMode
        {
            ApplicationStart,
            ForceSocialNetworkLogin
        }

        /// <summary>
        /// OpenModeType can be set only here, which fixes the login path for the stage's whole run.
        /// </summary>
        public PreLobbyStageParams(OpenMode openMode)
        {
            OpenModeType = openMode;
        }

        public OpenMode OpenModeType { get; private set; }
        public PreloaderBase Preloader { get; set; }
        public StageTargetPath Target { get; set; }
    }

    public class PreLobbyStageResult : StageResultBase
    {
        public PreloaderBase Preloader { get; set; }
        public bool IsNewUser { get; set; }
        public bool IsReturningUser { get; set; }
        public long FacebookReward { get; set; }

        public StageTargetPath Target { get; set; }

        /// <summary>
        /// The preloader and target are passed through unchanged from the parameters, so the next
        /// stage gets the same objects.
        /// </summary>
        public PreLobbyStageResult(PreLobbyStageParams parameters)
        {
            Preloader = parameters.Preloader;
            Target = parameters.Target;
        }
    }

    /// <summary>
    /// Says where to go after the pre-lobby: the lobby, or a game given by GameSubType in the
    /// plugin or slot variants, each with a GoldenRoom flag.
    /// </summary>
    public abstract class StageTargetPath
    {
    }

    public abstract class GameStageTargetPathBase : StageTargetPath
    {
        protected GameStageTargetPathBase(GameSubType game)
        {
            Game = game;
        }

        public GameSubType Game { get; set; }
    }

    public class PluginStageTargetPath : GameStageTargetPathBase
    {
        public bool GoldenRoom { get; set; }

        public PluginStageTargetPath(GameSubType game)
        : base(game)
        {
        }
    }

    public class SlotStageTargetPath : GameStageTargetPathBase
    {
        public bool GoldenRoom { get; set; }

        public SlotStageTargetPath(GameSubType game)
        : base(game)
        {
        }
    }

    public class LobbyStageTargetPath : StageTargetPath
    {
    }

    public class PrelobbyFailedStageResult : StageResultBase
    {
        public PrelobbyFailedStageResult(PreLobbyStageParams loadParams)
        {
            LoadParams = loadParams;
        }

        public PreLobbyStageParams LoadParams { get; set; }
    }

    public static class LoopHelper
    {
        /// <summary>
        /// Retries without a limit or a delay: an exception of type TException starts a new
        /// attempt, any other exception is rethrown with its stack, and the first value that comes
        /// back is returned.
        /// </summary>
        public static async Task<TResult> RepeatWhile<TException, TResult>(Func<Task<TResult>> func)
        {
            while (true)
            {
                try
                {
                    return await func();
                }
                catch (Exception ex)
                {
                    if (!(ex is TException))
                        throw;
                }
            }
        }
    }
}
