/*
 * Asynchronous bonus operations: list and collect the user's bonuses, read super bonus info, spin
 * or respin the super bonus, and query the recovery state.
 */
using System.Threading.Tasks;
using Slots.Common.Lobby.Model.Bonus.Info;

namespace Slots.Common.Lobby.Model.Bonus
{
    public interface IBonusService
    {
        Task<UserBonusesResponse> GetUserBonusesAsync();

        Task<CollectBonusResponse> CollectUserBonusAsync(int bonusId, string bonusType = "");

        Task<SuperBonusInfoResponse> GetSuperBonusInfoAsync(string bonusType);

        Task<SpinSuperBonusResponse> SpinSuperBonusAsync();

        Task<SpinSuperBonusResponse> RespinSuperBonusAsync();

        Task<BonusRecoveryInfoResponse> GetBonusRecoveryInfoAsync();
    }
}
