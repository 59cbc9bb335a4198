/*
 * One scatter feature to choose from, listed in ScatterResponse.ScatterInfos with its multipliers
 * and free spins.
 */
namespace ReelsEngine.BaseGame.ReelNetAPI
{
    public class ScatterInfo
    {
        public int Id { get; set; }
        public int BetMultiplier { get; set; }
        public int ProgressiveMultiplier { get; set; }
        public bool Bonus { get; set; }
        public int FreeSpinCount { get; set; }
        public int FreeSpinsMultiplier { get; set; }
    }
}
