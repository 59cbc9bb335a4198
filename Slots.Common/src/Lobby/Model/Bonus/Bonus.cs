/*
 * One bonus the user holds, with its type, value and super bonus details.
 */
namespace Slots.Common.Lobby.Model.Bonus
{
    public class Bonus
    {
        public int bonusId { get; set; }
        public string bonusType { get; set; }
        public long bonusValue { get; set; }
        public SpinResultSuperBonusInfo bonusInfo { get; set; }
    }
}
