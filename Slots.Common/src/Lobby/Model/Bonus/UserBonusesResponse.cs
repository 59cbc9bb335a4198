using System.Collections.Generic;
using System.Linq;

namespace Slots.Common.Lobby.Model.Bonus
{
    public class UserBonusesResponse
    {
        public List<Bonus> userBonuses { get; set; }

        /// <summary>
        /// The value of the user's SPECIAL_BONUS, 0 when there is none.
        /// </summary>
        public long GetSpecialBonusValue()
        {
            if (userBonuses == null)
            {
                return 0;
            }
            var bonus = userBonuses.FirstOrDefault(b => b.bonusType == "SPECIAL_BONUS");
            return bonus != null ? bonus.bonusValue : 0;
        }
    }
}
