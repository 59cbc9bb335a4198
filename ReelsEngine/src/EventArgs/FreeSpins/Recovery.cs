/*
 * Holds the free-spin state of a game entered part way through: whether the next spin is a gift
 * spin, the counts, the amount won, the mode and the multiplier.
 */
namespace ReelsEngine.EventArgs.FreeSpins
{
    /// <summary>
    /// The game was entered in the middle of free spins.
    /// </summary>
    public class Recovery
    {
        public Recovery(bool isNextSpinWillBeGift, int currentFreeSpins, int totalFreeSpins, double freeSpinsAmount,
            int freeSpinModeId, int increasingFreeSpinMultiplier)
        {
            IsNextSpinWillBeGift = isNextSpinWillBeGift;
            CurrentFreeSpins = currentFreeSpins;
            TotalFreeSpins = totalFreeSpins;
            // The amount arrives as a double and the cast to long drops any fraction toward zero,
            // so 12.9 becomes 12.
            FreeSpinsAmount = (long)freeSpinsAmount;
            FreeSpinModeId = freeSpinModeId;
            IncreasingFreeSpinMultiplier = increasingFreeSpinMultiplier;
        }

        public bool IsNextSpinWillBeGift { get; private set; }

        public int CurrentFreeSpins { get; private set; }

        public int TotalFreeSpins { get; private set; }

        public long FreeSpinsAmount { get; private set; }

        public int FreeSpinModeId { get; private set; }

        public int IncreasingFreeSpinMultiplier { get; private set; }
    }
}
