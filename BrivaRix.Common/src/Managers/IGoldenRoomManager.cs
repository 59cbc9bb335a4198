/*
 * Golden room gate: an unlocked flag, lobby and level-up hooks, and awaited popup calls that
 * return a bool.
 */
namespace BrivaRix.Common.Managers
{
    using System.Threading.Tasks;

    public interface IGoldenRoomManager
    {

        bool GoldenRoomUnlocked { get; }

        Task<bool> HandleBackToLobby();

        void HandleLevelUp();

        void HandleLobbyOpen();

        Task<bool> ShowGoldenRoomPopup();

        Task<bool> ShowGoldenRoomPopupOnLevelUp();
    }
}
