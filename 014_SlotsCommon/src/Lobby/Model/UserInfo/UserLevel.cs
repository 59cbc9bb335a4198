namespace Slots.Common.Lobby.Model.UserInfo
{
    public class UserLevel
    {
        public int level { get; set; }
        public long nextLevelExperience { get; set; }
        public long nextLevelReward { get; set; }
        public long coinsGiftTotalAmount { get; set; }
        public double coinsGiftTrsMultiplier { get; set; }
    }
}
