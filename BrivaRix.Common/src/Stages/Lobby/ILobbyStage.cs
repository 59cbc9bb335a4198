/*
 * Internal contract of the lobby stage, covering the frame update, the exposed screen, the relogin
 * target, game and in-app reloads and manager startup. Popups and the daily bonus return tasks, so
 * callers can await them.
 */
using System.Threading.Tasks;
using BrivaRix.Common.Screens;
using Evtero;

namespace BrivaRix.Common.Stages.Lobby
{
    internal interface ILobbyStage
    {
        void Update(GameTime time);
		IViewContext Screen { get; }
        ReloginTarget ReloginTarget { get; }
        void SetIsBackToLobby();
        void ReloadGames();
        void ReloadInApps();
        void RunMachineManager();
        void RunSpecialAssetsManager();
        /// <summary>
        /// Returns a Task, so callers can wait for the popups to finish before going on.
        /// </summary>
        Task ShowTrsPopups();
        void UpdateEmailPermission(string obj);
        Task ProcessDailyBonus();
        void Resume();
        void ShowKeepFavoriteGamesPopup();
    }
}
