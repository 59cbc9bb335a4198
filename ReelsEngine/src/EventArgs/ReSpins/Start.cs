/*
 * Carries the awaiter and the two re-spin counts when a sequence begins; all three are fixed at
 * construction and can only be read after that.
 */
namespace ReelsEngine.EventArgs.ReSpins
{
    /// <summary>
    /// A re-spin sequence begins.
    /// </summary>
    public class Start
    {
        public Start(Awaiter awaiter, int maxReSpinAmount, int reSpinsAmount)
        {
            Awaiter = awaiter;
            MaxReSpinAmount = maxReSpinAmount;
            ReSpinsAmount = reSpinsAmount;
        }

        public Awaiter Awaiter { get; private set; }

        public int MaxReSpinAmount { get; private set; }

        public int ReSpinsAmount { get; private set; }
    }
}
