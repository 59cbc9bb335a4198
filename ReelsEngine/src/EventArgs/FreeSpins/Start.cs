namespace ReelsEngine.EventArgs.FreeSpins
{
    /// <summary>
    /// Free spins begin (or more are won). Listeners hold the awaiter while their popup is open.
    /// </summary>
    public class Start
    {
        public Start(Awaiter awaiter, int currentFreeSpins, int totalFreeSpins, int freeSpinsAmount, int freeSpinModeId)
        {
            Awaiter = awaiter;
            CurrentFreeSpins = currentFreeSpins;
            TotalFreeSpins = totalFreeSpins;
            FreeSpinsAmount = freeSpinsAmount;
            FreeSpinModeId = freeSpinModeId;
        }

        public Awaiter Awaiter { get; private set; }

        /// <summary>
        /// The free spins left before this start.
        /// </summary>
        public int CurrentFreeSpins { get; private set; }

        public int TotalFreeSpins { get; private set; }

        /// <summary>
        /// The free spins won by this start.
        /// </summary>
        public int FreeSpinsAmount { get; private set; }

        public int FreeSpinModeId { get; private set; }
    }
}
