/*
 * Holds the three values from the multiplier popup that the progress bonus publishes in its end
 * event. They are fixed at construction.
 */
namespace Plugin.Common.Slot.Slot.Slot110.ProgressPanel
{
    internal class ProgreessWinDto
    {
        public readonly double Multiplier;
        public readonly double TotalWin;
        public readonly double Win;

        public ProgreessWinDto(double multiplier, double totalWin, double win)
        {
            Multiplier = multiplier;
            TotalWin = totalWin;
            Win = win;
        }
    }
}
