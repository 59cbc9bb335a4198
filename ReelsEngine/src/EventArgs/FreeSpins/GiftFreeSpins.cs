namespace ReelsEngine.EventArgs.FreeSpins
{
    /// <summary>
    /// Gift free spins were granted; FreeSpin tells whether they are played as gift spins now.
    /// </summary>
    public class GiftFreeSpins
    {
        public GiftFreeSpins(Awaiter awaiter, int count, bool freeSpin, int freeSpinModeId)
        {
            Awaiter = awaiter;
            Count = count;
            FreeSpin = freeSpin;
            FreeSpinModeId = freeSpinModeId;
        }

        public Awaiter Awaiter { get; private set; }

        public int Count { get; private set; }

        public bool FreeSpin { get; private set; }

        public int FreeSpinModeId { get; private set; }
    }
}
