using System.Threading.Tasks;
using Slots.Common.Lobby.Model.Bonus;

namespace Slots.Common.Lobby
{
    /// <summary>
    /// Bonus requests made of several calls.
    /// </summary>
    public class BonusServiceFacade
    {
        private readonly IBonusService _bonusService;

        public BonusServiceFacade(IBonusService bonusService)
        {
            _bonusService = bonusService;
        }

        /// <summary>
        /// Collects each of the bonuses, one after the other; the coins they gave in all.
        /// </summary>
        public async Task<long> CollectBonusesAsync(UserBonusesResponse bonuses)
        {
            long collected = 0;
            if (bonuses.userBonuses == null)
            {
                return collected;
            }

            foreach (var bonus in bonuses.userBonuses)
            {
                var response = await _bonusService.CollectUserBonusAsync(bonus.bonusId, bonus.bonusType ?? string.Empty);
                if (response != null)
                {
                    collected += response.bonusValue;
                }
            }
            return collected;
        }
    }
}
