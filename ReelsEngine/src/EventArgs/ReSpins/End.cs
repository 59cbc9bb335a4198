/*
 * Holds the largest and current re-spin counts when a sequence ends; both are set once, in the
 * constructor.
 */
namespace ReelsEngine.EventArgs.ReSpins
{
    /// <summary>
    /// A re-spin sequence ended.
    /// </summary>
    public class End
    {
        public End(int maxReSpinAmount, int reSpinsAmount)
        {
            MaxReSpinAmount = maxReSpinAmount;
            ReSpinsAmount = reSpinsAmount;
        }

        public int MaxReSpinAmount { get; private set; }

        public int ReSpinsAmount { get; private set; }
    }
}
