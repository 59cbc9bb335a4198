namespace ReelsEngine.EventArgs.FreeSpins
{
    /// <summary>
    /// The free spin counter changed. The multiplier is the one shown (the server's value plus one).
    /// </summary>
    public class UpdateCount
    {
        public UpdateCount(int currentFreeSpins, int totalFreeSpins, int increasingFreeSpinMultiplier)
        {
            CurrentFreeSpins = currentFreeSpins;
            TotalFreeSpins = totalFreeSpins;
            IncreasingFreeSpinMultiplier = increasingFreeSpinMultiplier;
        }

        public int CurrentFreeSpins { get; private set; }

        public int TotalFreeSpins { get; private set; }

        public int IncreasingFreeSpinMultiplier { get; private set; }
    }
}
