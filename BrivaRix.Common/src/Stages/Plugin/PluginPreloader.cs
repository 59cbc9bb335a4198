/*
 * Loads what a plugin session needs before it starts by filling in the PreloaderBase steps.
 * PreloadAsync resets the machine manager and loads feature statuses before handing over to the
 * base flow. The network step stores user bonuses on the game session and fetches user info and
 * games info into UserInfo and GamesInfo. It then passes the games info to the plugins manager and
 * updates contests. The late step reads those two responses and two feature flags to set up and
 * start the machine manager.
 */
using BrivaRix.Common.FeaturesChecker;
using BrivaRix.Common.Managers.Contests;
using BrivaRix.Common.Managers.Plugins;
using BrivaRix.Common.Managers.TotalRewardSocial;
using BrivaRix.Common.Screens;
using Slots.Common;
using Slots.Common.Helpers;
using Slots.Common.Lobby;
using Slots.Common.Lobby.Model.Bonus;
using Slots.Common.Lobby.Model.Games;
using Slots.Common.Lobby.Model.InApp;
using Slots.Common.Lobby.Model.UserInfo;
using Slots.Common.Machines;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using BrivaRix.Common.Stages.Lobby;

namespace BrivaRix.Common.Stages.Plugin
{
    public class PluginPreloader : PreloaderBase
    {
        private readonly GameSession _gameSession;
        private readonly BonusService _bonusService;
        private readonly RequestFacade _requestFacade;
        private readonly IMachineManager _machineManager;
        private readonly FeaturesChecker.FeaturesChecker _featuresChecker;
        private readonly ContestsManager _contestsManager;
        private readonly PluginsManager _pluginsManager;
        private readonly LobbyService _lobbyService;

        public PluginPreloader(
            TrsController totalRewardController,
            GameSession gameSession,
            BonusService bonusService, 
            LobbyService lobbyService,
            RequestFacade requestFacade,
            IMachineManager machineManager,
            FeaturesChecker.FeaturesChecker featuresChecker,
            ContestsManager contestsManager,
            PluginsManager pluginsManager
        ) 
            : base(featuresChecker, totalRewardController)
        {
            _gameSession = gameSession;
            _bonusService = bonusService;
            _requestFacade = requestFacade;
            _machineManager = machineManager;
            _featuresChecker = featuresChecker;
            _contestsManager = contestsManager;
            _pluginsManager = pluginsManager;
            _lobbyService = lobbyService;
        }

        /// <summary>
        /// Set by PreloadNetworkStuffAsync. LatePreloadAsync reads userLevel.level from it, so it
        /// must be filled before the late step runs.
        /// </summary>
        public GetUserInfoResponse UserInfo { get; set; }
        /// <summary>
        /// Also set by PreloadNetworkStuffAsync. Its games list needs at least one entry, because
        /// First() throws InvalidOperationException on an empty sequence.
        /// </summary>
        public GetGamesInfoResponse GamesInfo { get; set; }
        public DailyBonusInfoResponse DailyBonus { get; set; }
        public MessageResponse InAppMessages { get; set; }
        public UserBonusesResponse FacebookReward { get; set; }

        public LobbyStage.TopPanelController TopPanelController { get; set; }
        
        public override async Task PreloadAsync(IViewContext viewContext, IProgress<float> progress)
        {
            // The manager is reset before any stage runs. LatePreloadAsync later sets its flags,
            // initializes it and runs it.
            _machineManager.Reset();


            // Statuses are awaited before the base flow starts because LatePreloadAsync queries
            // IsEnabled for MachineManagement and GoldenRoom.
            await _featuresChecker.LoadFeatureStatuses();
            await base.PreloadAsync(viewContext, progress);
        }

        protected override async Task LatePreloadAsync(IViewContext viewContext, IProgress<float> progress)
        {
            var isMachineManagementEnabled = _featuresChecker.IsEnabled(FeatureType.MachineManagement);
            // Both flags are handed to the manager before Initialize is awaited, so initialization
            // sees them.
            _machineManager.SetMachineManagementEnabled(isMachineManagementEnabled);

            var isGoldenRoomEnabled = _featuresChecker.IsEnabled(FeatureType.GoldenRoom);
            _machineManager.SetGoldenRoomEnabled(isGoldenRoomEnabled);

            // Uses the first game in the list and the player's level. For example, a level 12 user
            // with games [A, B] initializes with A and 12.
            await _machineManager.Initialize(GamesInfo.games.First(), UserInfo.userLevel.level);
            _machineManager.Run();

        }

        protected override Task PreloadCPUStuffAsync(IViewContext viewContext, IProgress<float> progress)
        {
            // No local work is done here, so full progress is reported at once and this step
            // counts as finished.
            progress.Report(1.0f);
            return TaskHelpers.CompletedTask;
        }

        protected override async Task PreloadNetworkStuffAsync(IViewContext viewContext, IProgress<float> progress)
        {
            // The list type requires each call to yield Task<object> so both fit one batch.
            // Results come back by position, so index 0 must stay user info and index 1 games info
            // to match the casts below.
            List<System.Func<Task<object>>> batchCasinoTaskFunc = new List<System.Func<Task<object>>>()
            {
                () => _lobbyService.GetUserInfoAsync().UpCastToObject(),
                () => _lobbyService.GetGamesInfoAsync().UpCastToObject(),
            };

            // User bonuses are fetched on their own, before the batch, with isCatchable set. The
            // awaited result is stored on the shared game session.
            var userBonusSocialResult = await _requestFacade.CallAndRepeatWhileFails(
                () => _bonusService.GetUserBonusesAsync(),
                viewContext,
                isCatchable: true
            );

            _gameSession.UserBonusInfo = userBonusSocialResult;

            var batchCasinoResult = await _requestFacade.CallAndRepeatWhileFails(
                batchCasinoTaskFunc,
                viewContext
            );

            UserInfo = (GetUserInfoResponse) batchCasinoResult[0];
            GamesInfo = (GetGamesInfoResponse) batchCasinoResult[1];
            // The plugins manager gets the same games response that LatePreloadAsync later reads.
            _pluginsManager.SetGamesInfo(GamesInfo);

            // Contests are updated after both responses are stored, and the update is awaited
            // before full progress is reported.
            await _contestsManager.UpdateAsync();

            progress.Report(1.0f);
        }
    }
}
