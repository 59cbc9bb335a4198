namespace ReelsEngine.EventArgs.ReSpins
{
    /// <summary>
    /// The game was entered in the middle of re-spins.
    /// </summary>
    public class Recovery
    {
        public Recovery(int maxReSpinAmount, int reSpinsAmount)
        {
            MaxReSpinAmount = maxReSpinAmount;
            ReSpinsAmount = reSpinsAmount;
        }

        public int MaxReSpinAmount { get; private set; }

        public int ReSpinsAmount { get; private set; }
    }
}
