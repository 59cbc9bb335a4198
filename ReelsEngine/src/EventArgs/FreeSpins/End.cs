namespace ReelsEngine.EventArgs.FreeSpins
{
    /// <summary>
    /// The free spins are over; WinAmount is what they won together.
    /// </summary>
    public class End
    {
        public End(Awaiter awaiter, long winAmount, int totalFreeSpins, int freeSpinModeId)
        {
            Awaiter = awaiter;
            WinAmount = winAmount;
            TotalFreeSpins = totalFreeSpins;
            FreeSpinModeId = freeSpinModeId;
        }

        public Awaiter Awaiter { get; private set; }

        public long WinAmount { get; private set; }

        public int TotalFreeSpins { get; private set; }

        public int FreeSpinModeId { get; private set; }
    }
}
