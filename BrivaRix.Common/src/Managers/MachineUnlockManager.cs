/*
 * Picks which slot machine to announce when the user reaches a level. It filters the sub-games of
 * the game with id 1 down to those tied to the user's current level, then shows a machine unlocked
 * sub-stage for the first non-free, non-upcoming one. Whether the machine can start right away
 * depends on four plugin and download checks, which are passed to the sub-stage. The user's choice
 * is returned with the game.
 */
namespace BrivaRix.Common.Managers
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;

    using BrivaRix.Common.Managers.Plugins;
    using BrivaRix.Common.Stages;

    using Slots.Common;
    using Slots.Common.Lobby.Model.Games;
    using Slots.Common.Machines;

    public class MachineUnlockManager : IMachineUnlockManager
    {
        private IPluginsManager _pluginsManager;
        private IMachineManager _machineManager;
        private IStageManager _stageManager;
        private IStageFactory _stageFactory;

        public MachineUnlockManager(
            IPluginsManager pluginsManager,
            IMachineManager machineManager,
            IStageManager stageManager,
            IStageFactory stageFactory)
        {
            _pluginsManager = pluginsManager;
            _machineManager = machineManager;
            _stageManager = stageManager;
            _stageFactory = stageFactory;
        }

        /// <summary>
        /// Handles at most one machine: the loop returns after the first eligible game. An empty
        /// result (null GameSubType, Play false) means no game matched or the sub-stage was
        /// cancelled.
        /// </summary>
        public async Task<MachineForLevelResult> UnlockForLevel(IGameSession gameSession)
        {
            try
            {
                // First throws if no game has id 1, and only OperationCanceledException is caught
                // below.
                var games = gameSession.GamesInfo.games.First(g => g.id == 1).subGames
                                       .Where(g => g.levelTypeId == gameSession.UserLevel.level);

                foreach (var game in games.Where(g => g.roomType != RoomType.Free))
                {
                    // Ready only if every check passes: the sub-type is supported, the game is
                    // available, no app update is required, and the machine is downloaded. When
                    // this is false, the sub-stage is still shown, with IsReadyToRun false.
                    var isDeviceEnabledForGame = _pluginsManager.IsGameSupported(game.gameSubTypeId) &&
                                                 _pluginsManager.IsAvaiable(game) &&
                                                 !_pluginsManager.NeedApplicationUpdate(game) &&
                                                 _machineManager.IsDownloaded(game.gameSubTypeId);

                    // Upcoming games are skipped even though readiness was already computed for
                    // them.
                    if (game.upcomming)
                    {
                        continue;
                    }

                    var subStage = _stageFactory.MachineUnlockedSubStage();
                    var result = await _stageManager.CurrentStage.ShowSubStage<MachineUnlockedParams, MachineUnlockedResult>(
                        subStage,
                        new MachineUnlockedParams
                        {
                            GameId = game.gameSubTypeId,
                            IsReadyToRun = isDeviceEnabledForGame
                        });

                    return new MachineForLevelResult
                    {
                        GameSubType = game,
                        Play = result.Play
                    };
                }
            }
            catch (OperationCanceledException)
            {
            }

            return new MachineForLevelResult();
        }
    }

    /// <summary>
    /// Default values mean nothing was unlocked, or the user declined to play.
    /// </summary>
    public class MachineForLevelResult
    {
        public GameSubType GameSubType { get; set; }

        public bool Play { get; set; }
    }
}
