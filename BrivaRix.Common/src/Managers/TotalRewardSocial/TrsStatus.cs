namespace BrivaRix.Common.Managers.TotalRewardSocial
{
    /// <summary>
    /// The player's loyalty tier as the reward widget reports it.
    /// </summary>
    public class TrsStatus
    {
        public string AccountId { get; set; }

        public bool Enabled { get; set; }

        public TrsStatusType Status { get; set; }

        public int LevelUpStatusPoints { get; set; }
    }
}
