namespace ReelsEngine.EventArgs.FreeSpins
{
    /// <summary>
    /// Sent before each spin so listeners can start gift spins first.
    /// </summary>
    public class IsGiftFreeSpins
    {
        public IsGiftFreeSpins(Awaiter awaiter, int giftFreeSpins, int currentFreeSpins)
        {
            Awaiter = awaiter;
            // Same rule as the spin response: the spins left are all gift spins.
            IsGiftSpins = giftFreeSpins > 0 && giftFreeSpins == currentFreeSpins;
        }

        public Awaiter Awaiter { get; private set; }

        public bool IsGiftSpins { get; private set; }
    }
}
