namespace Plugin.Common.Slot.ScatterGameSelector
{
    /// <summary>
    /// Enum for featured type for ScatterGameSelector plugin.
    /// </summary>
    public enum FeaturedType
    {
        /// <summary>
        /// Non-featured item
        /// </summary>
        None = 0,

        /// <summary>
        /// Bonus featured item
        /// </summary>
        Bonus = 1,

        /// <summary>
        /// Free spins featured item
        /// </summary>
        FreeSpins = 2,

        /// <summary>
        /// Coins featured item
        /// </summary>
        Coins = 3
    }
}
