/*
 * Abstract base for game screen stages that provides relogin, social sharing and the steps for
 * opening a slot or plugin game. The relogin methods set ReloginInProgress while they run. On
 * success they complete the stage with a LogoutStageResult that names how the pre-lobby should
 * open. Starting a game goes through GetSlotMachine, which picks an icon state, and
 * GetStageResult, which picks a plugin or slot start result; both paths end in CompleteStage. It
 * also answers machine-download messages with popups, two of which are queued on the global
 * BlockingActionQueue at low priority. Many async paths swallow OperationCanceledException from
 * the stage's CancellationToken.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using BrivaRix.Common.Managers;
using BrivaRix.Common.Managers.Plugins;
using BrivaRix.Common.Managers.SocialSharing;
using BrivaRix.Common.Screens;
using BrivaRix.Common.Screens.Popups;
using BrivaRix.Common.Stages.Lobby;
using BrivaRix.Common.Utils;
using Core;
using Slots.Common;
using Slots.Common.Authentication.Flow;
using Slots.Common.Authentication.SocialNetwork;
using Slots.Common.Helpers;
using Slots.Common.Lobby.Model.Games;
using Slots.Common.Machines;
using Slots.Common.Network;

namespace BrivaRix.Common.Stages.Plugin
{
    public abstract class GameStageBase<TParams> : StageBase<TParams, StageResultBase>, IReloginable, IMachinesDownloadMessageBoxService where TParams : StageParamsBase
    {
        protected readonly IScreenFactory _screenFactory;
        protected readonly AuthenticationFlowFacade _authenticationFlowFacade;
        protected readonly ISocialSharingService _socialSharingService;
        protected readonly IPluginsManager _pluginsManager;
        protected readonly IPluginFactory _pluginsFactory;
        protected readonly IMachineManager _machineManager;
        protected readonly IApplicationMarketplace _applicationMarketplace;
        protected readonly RequestFacade _requestFacade;
        protected readonly IMachineUnlockManager _machineUnlockedManager;
        /// <summary>
        /// Obtained from the stage factory once, in the constructor.
        /// </summary>
        private readonly BeSocialController _beSocialController;
        protected readonly IStageFactory StageFactory;

        public abstract ReloginTarget ReloginTarget { get; }

        protected GameStageBase(
            IStageFactory stageFactory,
            IScreenFactory screenFactory,
            AuthenticationFlowFacade authenticationFlowFacade,
            ISocialSharingService socialSharingService,
            IPluginsManager pluginsManager,
            IPluginFactory pluginsFactory,
            IMachineManager machineManager,
            IApplicationMarketplace applicationMarketplace,
            RequestFacade requestFacade,
            IMachineUnlockManager machineUnlockedManager)
        {
            _screenFactory = screenFactory;
            _authenticationFlowFacade = authenticationFlowFacade;
            _socialSharingService = socialSharingService;
            _pluginsManager = pluginsManager;
            _pluginsFactory = pluginsFactory;
            _machineManager = machineManager;
            _applicationMarketplace = applicationMarketplace;
            _requestFacade = requestFacade;
            _beSocialController = stageFactory.BeSocialController();
            _machineUnlockedManager = machineUnlockedManager;

            StageFactory = stageFactory;
        }

        /// <summary>
        /// Leaves every service field null.
        /// </summary>
        protected GameStageBase()
        {
        }

        /// <summary>
        /// True only while a relogin call is running; each call resets it in finally, even on
        /// failure.
        /// </summary>
        protected bool ReloginInProgress { get; private set; }

        public Task ReloginInStandaloneMode()
        {
            return ReloginInStandaloneMode(ReloginTarget);
        }

        /// <summary>
        /// Logs out first, then completes the stage so the pre-lobby opens as on application start.
        /// An exception from LogoutAsync propagates without completing the stage.
        /// </summary>
        public async Task ReloginInStandaloneMode(ReloginTarget reloginTarget)
        {
            ReloginInProgress = true;

            try
            {
                await _authenticationFlowFacade.LogoutAsync();
                CompleteStage(new LogoutStageResult(PreLobby.PreLobbyStageParams.OpenMode.ApplicationStart, reloginTarget));
            }
            finally
            {
                ReloginInProgress = false;
            }
        }

        public async Task ReloginInSocialNetworkMode()
        {
            await ReloginInSocialNetworkMode(ReloginTarget);
        }

        /// <summary>
        /// A global overlay covers the screen until finally disposes it. The stage completes with
        /// ForceSocialNetworkLogin only when SafeCall reports success. On failure, cancellation or
        /// an AppException the player stays on this stage.
        /// </summary>
        public async Task ReloginInSocialNetworkMode(ReloginTarget reloginTarget)
        {
            ReloginInProgress = true;

            var progress = Static.OverlayManager.ShowGlobalOverlay();
            try
            {
                var result = await _requestFacade.SafeCall(() => _authenticationFlowFacade.GetSocialNetworkUserInfo(), Screen);
                if (result.Success)
                {
                    CompleteStage(new LogoutStageResult(PreLobby.PreLobbyStageParams.OpenMode.ForceSocialNetworkLogin, reloginTarget));
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (AppException)
            {
            }
            finally
            {
                ReloginInProgress = false;
                progress.Dispose();
            }
        }

        /// <summary>
        /// Has three outcomes: Shared if the service accepts the share at once; otherwise the
        /// be-social popup is shown. That popup gives ReloginedToSocialNetwork if the player chose
        /// relogin, and Canceled if not.
        /// </summary>
        protected async Task<BonusSharingResult> TryShare(SharingBase sharing)
        {
            if (!_socialSharingService.TryShare(sharing, Screen))
            {
                var wasRelogin = await ShowBeSocialPopup();
                if (wasRelogin)
                {
                    return BonusSharingResult.ReloginedToSocialNetwork;
                }
            }
            else
            {
                return BonusSharingResult.Shared;
            }

            return BonusSharingResult.Canceled;
        }

        /// <summary>
        /// The return value reports the player's choice, not whether the relogin that follows
        /// succeeded. The relogin uses the stage's own ReloginTarget.
        /// </summary>
        protected virtual async Task<bool> ShowBeSocialPopup()
        {
            var relogin = await _beSocialController.ShowBeSocialPopup(Screen);
            if (relogin)
            {
                await ReloginInSocialNetworkMode();
            }

            return relogin;
        }

        /// <summary>
        /// The icon state's OnClick handles any update or store step. The stage is completed toward
        /// the game only if the state then reports NeedRunGame.
        /// </summary>
        protected async Task RunGameAsync(GameSubType gameInfo, long bet = 0L)
        {
            try
            {
                var iconState = GetSlotMachine(gameInfo);
                await iconState.OnClick(gameInfo);
                if (iconState.NeedRunGame)
                {
                    RunSlotGame(gameInfo, bet);
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// Returns true only when an unlocked game came back with Play set, and in that case the
        /// stage is already completed toward it. A null result, a missing game, Play false or
        /// cancellation all give false.
        /// </summary>
        protected virtual async Task<bool> ShowNewGameUnlockedForLevel(IGameSession gameSession)
        {
            try
            {
                var machineForLevelResult = await _machineUnlockedManager.UnlockForLevel(gameSession);
                if (machineForLevelResult != null && machineForLevelResult.GameSubType != null)
                {
                    if (machineForLevelResult.Play)
                    {
                        var result = GetStageResult(machineForLevelResult.GameSubType);
                        CompleteStage(result);
                        return true;
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }

            return false;
        }

        /// <summary>
        /// If the application itself needs an update, the store state is used; otherwise the state
        /// that updates and downloads the slot.
        /// </summary>
        protected SlotIconState GetSlotMachine(GameSubType gameInfo)
        {
            if (_pluginsManager.NeedApplicationUpdate(gameInfo))
            {
                return new SlotIconToStoreState(_screenFactory as ScreenFactory, _applicationMarketplace, Screen, CancellationToken, _pluginsManager);
            }

            return new SlotIconUpdateSlotState(_screenFactory as ScreenFactory, Screen, _machineManager, this, CancellationToken, _pluginsFactory, _pluginsManager);
        }

        protected void RunSlotGame(GameSubType gameInfo, long bet)
        {
            var stageResult = GetStageResult(gameInfo, bet);
            CompleteStage(stageResult);
        }

        /// <summary>
        /// The default is a plugin start. A slot start is chosen only when the factory is a slot
        /// factory and holds the game as a slot.
        /// </summary>
        protected StageResultBase GetStageResult(GameSubType game, long bet = 0L)
        {
            StageResultBase stageResult = new Lobby.StartPluginStageResult(game, bet);
            var isSlotFactory = _pluginsFactory is global::Plugin.Common.Slot.ISlotGameFactory;
            // ContainsSlotGame is queried for every factory. A slot factory that does not hold the
            // game still yields the plugin start result.
            var isSlotGame = _pluginsFactory.ContainsSlotGame(game);
            if (isSlotFactory && isSlotGame)
            {
                stageResult = new Lobby.StartSlotStageResult(game, bet);
            }

            return stageResult;
        }

        /// <summary>
        /// Returns the player's answer from the popup; cancellation counts as no.
        /// </summary>
        public async Task<bool> CanDownloadOnMeteredConnection(int gameId)
        {
            try
            {
                var popup = await _screenFactory.DownloadOnMeteredConnection().WithCancellation(CancellationToken);
                return await Screen.ShowModal(popup);
            }
            catch (OperationCanceledException)
            {
                return false;
            }
        }

        /// <summary>
        /// Only queues the popup and returns before it is shown.
        /// </summary>
        public void ShowItsOnTheWay()
        {
            BlockingActionQueue.Instance.AddAction(new BlockingActionCommand(async () =>
            {
                await ShowItsOnTheWayWrapper();
            }, BlockingActionCommandType.GameStageBase_ShowItsOnTheWay, () => IsCompleted, BlockingActionPriorityType.Low));
        }

        /// <summary>
        /// Cancellation while loading or showing the popup ends the action quietly.
        /// </summary>
        private async Task ShowItsOnTheWayWrapper()
        {
            try
            {
                var popup = await _screenFactory.MachineDownloadingPopup().WithCancellation(CancellationToken);
                await Screen.ShowModal(popup);
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// Queues the popup and returns at once; the popup is loaded and shown later, when the
        /// queue runs the command.
        /// </summary>
        public void ShowNoInternetConnection()
        {
            try
            {
                BlockingActionQueue.Instance.AddAction(new BlockingActionCommand(async () =>
                {
                    var machineDownloadMessageBoxPopup = await _screenFactory.NoInternetConnectionPopup().WithCancellation(CancellationToken);
                    await Screen.ShowModal(machineDownloadMessageBoxPopup);
                }, BlockingActionCommandType.GameStageBase_ShowNoInternetConnection, () => IsCompleted, BlockingActionPriorityType.Low));
            }
            catch (OperationCanceledException)
            {
            }
        }
    }
}
