/*
 * Initialize takes a game type and the user's level; the other members query or steer downloads
 * for each sub game id (downloaded, pending, has an update, progress), move a game forward or
 * update it with a message box service, switch machine management and the golden room on or off,
 * and pause or resume downloading.
 */
using System.Threading.Tasks;
using Slots.Common.Lobby.Model.Games;

namespace Slots.Common.Machines
{
    /// <summary>
    /// Downloads and updates the machines (sub games) the player may open.
    /// </summary>
    public interface IMachineManager
    {
        Task Initialize(GameType game, int userLevel);

        void Run();

        void Reset();

        void SetMachineManagementEnabled(bool enabled);

        void SetGoldenRoomEnabled(bool enabled);

        bool IsDownloaded(int gameSubTypeId);

        bool IsPending(int gameSubTypeId);

        bool HasUpdate(int gameSubTypeId);

        float GetProgress(int gameSubTypeId);

        Task PrioritizeGame(int gameSubTypeId, IMachinesDownloadMessageBoxService messageBoxService);

        Task UpdateGame(int gameSubTypeId, IMachinesDownloadMessageBoxService messageBoxService);

        void PauseDownload();

        void ResumeDownload();
    }
}
