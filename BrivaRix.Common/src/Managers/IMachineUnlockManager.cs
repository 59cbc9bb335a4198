/*
 * Declares one awaited unlock step that takes the game session.
 */
namespace BrivaRix.Common.Managers
{
    using System.Threading.Tasks;
    using Slots.Common;

    public interface IMachineUnlockManager
    {
        Task<MachineForLevelResult> UnlockForLevel(IGameSession gameSession);
    }
}
