/*
 * Runs the game's single active stage and moves between stages. Each switch is marshalled onto the
 * game context. There the running stage is cancelled if still active, the new stage preloads,
 * matching transitions get a prepare hook before the old stage unloads, and a main hook runs after
 * the new stage becomes current. When the new stage's Run returns, StageCompleted picks the next
 * stage from the result's runtime type, so control loops back into GoToStagePending. Frame updates
 * and pause or resume events go to whatever stage is current. Each stage type keeps one property
 * dictionary across visits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BrivaRix.Common.FeaturesChecker;
using BrivaRix.Common.Stages.Lobby;
using BrivaRix.Common.Stages.Plugin;
using BrivaRix.Common.Stages.PreLobby;
using BrivaRix.Common.Stages.Slot;
using BrivaRix.Common.Stages.Transitions.Manager;
using Evtero;
using Slots.Common;
using Slots.Common.Events;
using XLog;
using UserInfoResponse = Slots.Common.Lobby.Model.UserInfo.GetUserInfoResponse;

namespace BrivaRix.Common.Stages
{
    public class StageManager : IDisposable, IListener<GamePausedEvent>, IListener<GameResumedEvent>, IStageManager
    {
        private static Logger Log = LogManager.Default.GetLogger(typeof(StageManager).Name);
        private readonly IStageFactory _stageFactory;
        private readonly GameSession _gameSession;
        private readonly SpecialAssetsSwitcher _specialAssetsSwitcher;
        private readonly FeaturesChecker.FeaturesChecker _featuresChecker;

        /// <summary>
        /// Keyed by the stage's runtime type. Containers are created lazily by
        /// GetPropertiesContainer and never removed, so a stage type loaded again receives the same
        /// dictionary it filled before.
        /// </summary>
        private readonly Dictionary<Type, Dictionary<string, object>> _stageProperties =
            new Dictionary<Type, Dictionary<string, object>>();

        /// <summary>
        /// Set only by Dispose. GoToStagePendingInternal checks it first, so a switch that reaches
        /// the game context after disposal returns without touching stages.
        /// </summary>
        private bool _isDisposed;

        public StageManager(IStageFactory stageFactory,
            SpecialAssetsSwitcher specialAssetsSwitcher,
            FeaturesChecker.FeaturesChecker featuresChecker, GameSession gameSession)
        {
            _stageFactory = stageFactory;
            _specialAssetsSwitcher = specialAssetsSwitcher;
            _featuresChecker = featuresChecker;
            _gameSession = gameSession;
            // The factory gets its back-reference first. CurrentStage starts as a loaded NullStage
            // so Update, Pause, Resume and the first switch's CancelStage and Unload calls always
            // have a stage to act on.
            _stageFactory.StageManager = this;
            CurrentStage = NullStage();
        }

        public IStage CurrentStage { get; private set; }

        public IStageFactory Factory
        {
            get { return _stageFactory; }
        }

        public void Update(GameTime time)
        {
            CurrentStage.Update(time);
        }

        public void Handle(GamePausedEvent message)
        {
            CurrentStage.Pause();
        }

        public void Handle(GameResumedEvent message)
        {
            CurrentStage.Resume();
        }

        /// <summary>
        /// Queues a highest-priority Force_ClearActions command whose only work is completing the
        /// returned task. The task therefore finishes only once BlockingActionQueue actually runs
        /// that command.
        /// </summary>
        private Task ForceClearActions()
        {
            var tcs = new TaskCompletionSource<bool>();
            var unblockAction = new BlockingActionCommand(async () => tcs.SetResult(true), BlockingActionCommandType.Force_ClearActions,
                null, BlockingActionPriorityType.Highest, true);
            // The handler answers true to the command's clear-actions query.
            unblockAction.NeedToClearActionsEvent += () => true;
            BlockingActionQueue.Instance.AddAction(unblockAction);
            return tcs.Task;
        }

        /// <summary>
        /// Waits for the forced clear command to run before requesting the pre-lobby stage. The
        /// returned task ends once the pre-lobby stage is current, not when it finishes running.
        /// </summary>
        protected virtual async Task PreLobby(PreLobbyStageParams parameters)
        {
            await ForceClearActions();

            await GoToStagePending<PreLobbyStageParams, StageResultBase>(_stageFactory.PreLobbyStage(), parameters);
        }

        /// <summary>
        /// Restarts through the pre-lobby stage in ApplicationStart mode, targeting the lobby with
        /// the lobby preloader.
        /// </summary>
        public Task ReloadGame()
        {
            return PreLobby(new PreLobbyStageParams(PreLobbyStageParams.OpenMode.ApplicationStart)
            {
                Target = new LobbyStageTargetPath(),
                Preloader = Factory.LobbyPreloader()
            });
        }

        public Task SlotStage(SlotStageParams parameters)
        {
            return GoToStagePending<SlotStageParams, StageResultBase>(_stageFactory.SlotStage(), parameters);
        }

        /// <summary>
        /// Chooses the next stage from the result's runtime type. The lobby and plugin branches
        /// call void helpers that do not wait for the switch, while the slot and pre-lobby branches
        /// await it. An unrecognised result throws NotSupportedException, which propagates out of
        /// GoToStagePendingInternal.
        /// </summary>
        private async Task StageCompleted(StageResultBase result)
        {
            Log.Info(String.Format("Stage {0} completed with {1}", CurrentStage.GetType().Name, result.GetType().Name));
            if (result is PreLobbyStageResult)
            {
                var preLobbyResult = (PreLobbyStageResult)result;
                OpenTarget(preLobbyResult.Target, preLobbyResult);
            }
            else if (result is StartPluginStageResult)
            {
                var startPluginResult = (StartPluginStageResult)result;
                PluginStage(new PluginStageParams(startPluginResult.GameInfo, startPluginResult.InitialTotalBet));
            }
            else if (result is StartSlotStageResult)
            {
                var startSlotResult = (StartSlotStageResult)result;
                await SlotStage(new SlotStageParams(startSlotResult.GameInfo, startSlotResult.InitialTotalBet));
            }
            else if (result is BackToLobbyPluginStageResult)
            {
                // Feature statuses are reloaded and awaited before the lobby switch is requested.
                await _featuresChecker.LoadFeatureStatuses();
                var backToLobbyResult = (BackToLobbyPluginStageResult)result;
                Lobby(backToLobbyResult);
            }
            else if (result is LogoutStageResult)
            {
                var logoutResult = (LogoutStageResult)result;
                PreLobbyStageParams preLobbyParams;
                // A logout from the lobby, or one whose relogin target is Lobby, re-enters
                // pre-lobby aimed at the lobby.
                if (CurrentStage is LobbyStage || logoutResult.ReloginTarget == ReloginTarget.Lobby)
                {
                    preLobbyParams = new PreLobbyStageParams(logoutResult.PreLobbyMode)
                    {
                        Preloader = Factory.LobbyPreloader(),
                        Target = new LobbyStageTargetPath(),
                    };
                }
                else
                {
                    // Otherwise the target is rebuilt from the game held by the current plugin or
                    // slot stage. If the current stage is neither, the target stays null, and
                    // OpenTarget later does nothing for it.
                    var currentPluginStage = CurrentStage as PluginStage;
                    var currentSlotStage = CurrentStage as SlotStage;
                    StageTargetPath currentStageTargetPath = null;
                    if (currentPluginStage != null)
                    {
                        currentStageTargetPath = logoutResult.ReloginTarget == ReloginTarget.Lobby
                            ? new LobbyStageTargetPath()
                            : new PluginStageTargetPath(currentPluginStage.CurrentGame);
                    }
                    else if (currentSlotStage != null)
                    {
                        currentStageTargetPath = logoutResult.ReloginTarget == ReloginTarget.Lobby
                            ? new LobbyStageTargetPath()
                            : new SlotStageTargetPath(currentSlotStage.CurrentGame);
                    }
                    // The plugin preloader is used for both plugin and slot targets.
                    preLobbyParams = new PreLobbyStageParams(logoutResult.PreLobbyMode)
                    {
                        Preloader = Factory.PluginPreloader(),
                        Target = currentStageTargetPath,
                    };
                }
                await PreLobby(preLobbyParams);
            }
            else if (result is PrelobbyFailedStageResult)
            {
                var preLobbyFailedParams = (PrelobbyFailedStageResult)result;
                // A failed pre-lobby is retried with the load parameters the failure result
                // carries.
                await PreLobby(preLobbyFailedParams.LoadParams);
            }
            else
            {
                throw new NotSupportedException("Unknown stage result: " + result.GetType());
            }
        }

        /// <summary>
        /// Repeated calls do nothing. The current stage is unloaded and replaced by a fresh
        /// NullStage so later Update or event calls still have a target.
        /// </summary>
        public void Dispose()
        {
            if (!_isDisposed)
            {
                _isDisposed = true;
                CurrentStage.Unload();
                CurrentStage = NullStage();
            }
        }

        /// <summary>
        /// Builds lobby parameters from the session's user info, level, status, bonuses and reward
        /// coins. Only the scroll, room name and room id come from the result; both message flags
        /// are false.
        /// </summary>
        private void Lobby(BackToLobbyPluginStageResult backToLobbyParams)
        {
            var userInfo = new UserInfoResponse
            {
                userInfo = _gameSession.UserInfo,
                userLevel = _gameSession.UserLevel,
                userStatus = _gameSession.UserStatus
            };
            var userBonuses = _gameSession.UserBonusInfo;
            bool newMsgPromotions = false;
            bool newMsgFraud = false;
            var roomName = backToLobbyParams.RoomName;
            var roomId = backToLobbyParams.RoomIdForGame;
            Lobby(new LobbyStageParams(
                userInfo,
                null,
                userBonuses,
                null,
                newMsgPromotions,
                newMsgFraud,
                _gameSession.FacebookRewardCoins,
                backToLobbyParams.Scroll,
                false,
                roomName,
                roomId,
                false));
        }

        /// <summary>
        /// An asset switch is attempted before every lobby and plugin switch. The task from
        /// GoToStagePending is discarded, so callers do not wait for the lobby to become current.
        /// </summary>
        private void Lobby(LobbyStageParams parameters)
        {
            _specialAssetsSwitcher.TryToSwitchAssets();
            GoToStagePending(_stageFactory.LobbyStage(), parameters);
        }

        private void PluginStage(PluginStageParams parameters)
        {
            _specialAssetsSwitcher.TryToSwitchAssets();
            GoToStagePending(_stageFactory.PluginStage(), parameters);
        }

        /// <summary>
        /// Completion is signalled through tcs, which GoToStagePendingInternal sets once the new
        /// stage is current. Callers resume before the stage runs, not after it ends. Only
        /// NullReferenceException is caught and logged here.
        /// </summary>
        private Task GoToStagePending<TParams, TResult>(StageBase<TParams, TResult> stage, TParams parameters)
            where TParams : StageParamsBase where TResult : StageResultBase
        {
            var tcs = new TaskCompletionSource<Unit>();

            ContextMarshaller.MarshalAsync(Static.Game, async () =>
            {
                try
                {
                    await
                        Core.Utils.AsyncOps.Try(
                            () => GoToStagePendingInternal(stage, parameters, tcs),
                            CancellationToken.None);
                }
                catch (NullReferenceException ex)
                {
                    Log.Fatal("StageManager.GoToStagePending() ", ex);
                }
            });

            return tcs.Task;
        }

        /// <summary>
        /// The order matters. Cancel the old stage, preload the new one while the old is still
        /// loaded, run prepare hooks, unload the old, load the new, make it current, run transition
        /// hooks, then dispose the old stage.
        /// </summary>
        private async Task<Unit> GoToStagePendingInternal<TParams, TResult>(StageBase<TParams, TResult> stage,
            TParams parameters, TaskCompletionSource<Unit> tcs)
            where TParams : StageParamsBase where TResult : StageResultBase
        {
            if (_isDisposed)
            {
                return Unit.Nothing;
            }

            // A stage cancelled here that ends its own Run with TaskCanceledException is logged by
            // the catch below, in that stage's own call, instead of producing a result.
            if (!CurrentStage.IsCompleted)
            {
                CurrentStage.CancelStage();
            }

            await stage.PreLoad(parameters);

            Log.Trace(String.Format("Stage {0} unloading...", CurrentStage.GetType().Name));

            // Prepare hooks run while the old stage is still loaded and current.
            HandleBeforeGoToStage(stage, CurrentStage);
            CurrentStage.Unload();

            Log.Trace(String.Format("Stage {0} loading...", stage.GetType().Name));
            // Load receives the per-type container, so values a stage stored on an earlier visit
            // are visible again.
            stage.Load(parameters, GetPropertiesContainer(stage.GetType()));

            var previousStage = CurrentStage;
            CurrentStage = stage;
            // Transition hooks run after CurrentStage changes, so they see the new stage as
            // current. If one throws, the exception is rethrown from here. The previous stage is
            // then not disposed and tcs is not set.
            HandleGoToStage(stage, previousStage);
            previousStage.Dispose();
            previousStage = null;
            // The first collection finds the disposed stage's unreachable objects. Waiting runs
            // their finalizers, and the second collection frees objects those finalizers released.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            // Callers of GoToStagePending resume here, before Run starts.
            tcs.SetResult(Unit.Nothing); 
            Log.Info(String.Format("Stage {0} running with params {1} ...", stage.GetType().Name, parameters));
            try
            {
                // The result drives StageCompleted, which requests the next switch. ClearActions
                // runs only after that request returns or after a cancellation.
                var result = await stage.Run();
                await StageCompleted(result);
            }
            catch (TaskCanceledException)
            {
                Log.Info(String.Format("Stage {0} cancelled...", stage.GetType().Name));
            }
            await stage.ClearActions();
            return Unit.Nothing;
        }

        private void HandleGoToStage(IStage newStage, IStage currentStage)
        {
            foreach (var transition in GetSuitableTransitions(newStage, currentStage))
            {
                Log.Debug(String.Format("Transition {0} is being executed", transition.GetType().Name));
                try
                {
                    transition.OnTransition(currentStage, newStage);
                }
                catch (Exception ex)
                {
                    Log.Error("Transition failed", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Re-queries the factory on every call and filters lazily. For example, PluginStage to
        /// LobbyStage matches FromSlotsToLobbyTransition and also the anywhere transition, because
        /// LobbyStage is not in its ignore list.
        /// </summary>
        private IEnumerable<TransitionBase> GetSuitableTransitions(IStage newStage, IStage currentStage)
        {
            var transitions = Factory.GetStageTransitions();
            Type fromStageType = currentStage.GetType();
            Type toStageType = newStage.GetType();
            return transitions.Where(i => i.StageFrom.IsSuitable(fromStageType) && i.StageTo.IsSuitable(toStageType));
        }

        private void HandleBeforeGoToStage(IStage newStage, IStage currentStage)
        {
            foreach (var transition in GetSuitableTransitions(newStage, currentStage))
            {
                transition.OnPrepareTransition(currentStage, newStage);
            }
        }

        /// <summary>
        /// The null stage is loaded with empty parameters and a throwaway dictionary, not one from
        /// _stageProperties.
        /// </summary>
        private NullStage NullStage()
        {
            var nullStage = new NullStage();
            nullStage.Load(new StageParamsBase(), new Dictionary<string, object>());
            return nullStage;
        }

        private Dictionary<string, object> GetPropertiesContainer(Type stageType)
        {
            Dictionary<string, object> container;
            if (!_stageProperties.TryGetValue(stageType, out container))
                container = _stageProperties[stageType] = new Dictionary<string, object>();
            return container;
        }

        /// <summary>
        /// Checks the lobby target first. Next, a game target whose level type exceeds the player's
        /// current level goes to the lobby instead; for example, levelTypeId 12 with CurrentLevel
        /// 10 opens the lobby. Otherwise plugin or slot targets open with an initial total bet of
        /// 0. A null or unmatched target opens nothing.
        /// </summary>
        private void OpenTarget(StageTargetPath target, PreLobbyStageResult asPreLobbyResult)
        {
            var gameTarget = target as GameStageTargetPathBase;
            if (target is LobbyStageTargetPath)
            {
                Lobby(asPreLobbyResult.ToLobbyParams());
            }
            else if (gameTarget != null && gameTarget.Game != null && gameTarget.Game.levelTypeId > _gameSession.CurrentLevel)
            {
                Lobby(new BackToLobbyPluginStageResult());
            }
            else if (target is PluginStageTargetPath)
            {
                var pluginTarget = (PluginStageTargetPath)target;
                PluginStage(new PluginStageParams(pluginTarget.Game, 0));
            }
            else if (target is SlotStageTargetPath)
            {
                var slotTarget = (SlotStageTargetPath)target;
                SlotStage(new SlotStageParams(slotTarget.Game, 0));
            }
        }
    }
}
