using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Slots.Common.Events;
using Slots.Common.Lobby.Model.Games;

namespace Slots.Common.Machines
{
    /// <summary>
    /// The machines of this build ship inside the app (their packages are read from the app's
    /// asset storage), so none is downloaded: every machine of the game is installed once the
    /// manager is initialized, and the icons are told so.
    /// </summary>
    public class MachineManager : IMachineManager
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly HashSet<int> _installed = new HashSet<int>();
        private bool _machineManagementEnabled;
        private bool _goldenRoomEnabled;
        private bool _paused;

        public MachineManager(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        public Task Initialize(GameType game, int userLevel)
        {
            var ids = game.subGames == null ? new int[0] : game.subGames.Where(g => !g.upcomming).Select(g => g.gameSubTypeId).ToArray();
            foreach (var id in ids)
            {
                _installed.Add(id);
            }
            _eventAggregator.SendMessageAsync(new MachineDownloadFinishEvent(ids));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Nothing is left to download.
        /// </summary>
        public void Run()
        {
        }

        public void Reset()
        {
            _installed.Clear();
            _eventAggregator.SendMessageAsync(new MachineDownloadResetEvent());
        }

        public void SetMachineManagementEnabled(bool enabled)
        {
            _machineManagementEnabled = enabled;
        }

        public void SetGoldenRoomEnabled(bool enabled)
        {
            _goldenRoomEnabled = enabled;
        }

        public bool IsDownloaded(int gameSubTypeId)
        {
            return _installed.Contains(gameSubTypeId);
        }

        public bool IsPending(int gameSubTypeId)
        {
            return false;
        }

        public bool HasUpdate(int gameSubTypeId)
        {
            return false;
        }

        public float GetProgress(int gameSubTypeId)
        {
            return IsDownloaded(gameSubTypeId) ? 1f : 0f;
        }

        public Task PrioritizeGame(int gameSubTypeId, IMachinesDownloadMessageBoxService messageBoxService)
        {
            return Install(gameSubTypeId);
        }

        public Task UpdateGame(int gameSubTypeId, IMachinesDownloadMessageBoxService messageBoxService)
        {
            return Install(gameSubTypeId);
        }

        public void PauseDownload()
        {
            _paused = true;
        }

        public void ResumeDownload()
        {
            _paused = false;
        }

        /// <summary>
        /// A machine the game did not list at Initialize (e.g. a new one) is installed on request.
        /// </summary>
        private Task Install(int gameSubTypeId)
        {
            if (_installed.Add(gameSubTypeId))
            {
                _eventAggregator.SendMessageAsync(new MachineDownloadFinishEvent(new[] { gameSubTypeId }));
            }
            return Task.CompletedTask;
        }
    }
}
