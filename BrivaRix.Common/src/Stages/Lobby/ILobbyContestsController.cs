/*
 * Adds to the contests controller a welcome popup, attachment to a lobby screen and a forced
 * refresh. Implementers must also be disposable.
 */
using System;
using BrivaRix.Common.Managers.Contests;
using BrivaRix.Common.Screens.Lobby;

namespace BrivaRix.Common.Stages.Lobby
{
    public interface ILobbyContestsController : IContestsController, IDisposable
    {
        void ShowWelcomeContestsPopup();
        void Attach(ILobbyScreen lobbyScreen);
        void ForceUpdate();
    }
}
