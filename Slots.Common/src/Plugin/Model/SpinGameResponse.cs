/*
 * A spin reply that extends BonusLevelResponse with the spin result, win type, level rewards, rate
 * status, experience multiplier, spinTs, deposit box balance and jackpot token.
 */
namespace Slots.Common.Plugin.Model
{
    public class SpinGameResponse : BonusLevelResponse
    {
        public SpinResult spinResult { get; set; }
        public string winType { get; set; }
        public LevelRewards rewards { get; set; }
        public bool dosEnabled { get; set; }
        public RateStatus RateStatusEnum { get; set; }
        public int experienceMultiplier { get; set; }
        public long spinTs { get; set; }
        public double depositBoxBalance { get; set; }
        public string jackpotToken { get; set; }
    }
}
