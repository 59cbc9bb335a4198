/*
 * Lobby top panel contract that extends the shared top panel controller with a status icon, back
 * button, jackpot panel setup and attachment to a lobby stage. It is disposable.
 */
using System;
using BrivaRix.Common.Managers.TotalRewardSocial;
using BrivaRix.Common.Stages.Panels;

namespace BrivaRix.Common.Stages.Lobby
{
	public interface ILobbyTopPanelController : ITopPanelController, IDisposable
	{
		void ShowTrButton();
        /// <summary>
        /// The status is nullable, so callers may pass null.
        /// </summary>
        void ChangeTrsStatusIcon(TrsStatusType? currentStatus);
        void Unload();
		void AttachView(LobbyStage lobbyStage);
		void ShowBackButton();
		void InitJackpotPanel(int gameSubTypeId);
	}
}
