namespace ReelsEngine.EventArgs.ReSpins
{
    /// <summary>
    /// The last re-spin of a sequence comes next.
    /// </summary>
    public class Last
    {
        public Last(Awaiter awaiter, int maxReSpinAmount, int reSpinsAmount)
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
