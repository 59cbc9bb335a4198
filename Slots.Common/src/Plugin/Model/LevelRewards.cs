/*
 * The coin amount that a SpinGameResponse carries as its rewards.
 */
namespace Slots.Common.Plugin.Model
{
    public class LevelRewards
    {
        public long rewardCointAmount { get; set; }
    }
}
