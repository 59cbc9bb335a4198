/*
 * One option of a scatter mini game: bet and progressive multipliers, a bonus flag, and free spins
 * with their multiplier.
 */
namespace Slots.Common.Plugin.Model
{
    public class ScatterMiniGameFeatures
    {
        public int id { get; set; }
        public int betMultiplier { get; set; }
        public int progressiveMultiplier { get; set; }
        public bool bonus { get; set; }
        public int freeSpins { get; set; }
        public int freeSpinsMultiplier { get; set; }
    }
}
