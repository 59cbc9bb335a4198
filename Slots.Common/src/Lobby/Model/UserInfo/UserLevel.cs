using Newtonsoft.Json;

namespace Slots.Common.Lobby.Model.UserInfo
{
    public class UserLevel
    {
        public int level { get; set; }
        public long nextLevelExperience { get; set; }
        public long nextLevelReward { get; set; }
        public long coinsGiftTotalAmount { get; set; }
        public double coinsGiftTrsMultiplier { get; set; }
        // The player's experience as the server counts it.
        public long levelExperience { get; set; }

        // The level the server sent, as the slot stage reads it when it syncs the session.
        [JsonIgnore]
        public int levelNumber { get { return level; } }
    }
}
