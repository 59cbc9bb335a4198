/*
 * Per-machine sound names for anticipation, reel spinning, wins, spin and stop clicks, Inrease and
 * Decrease, paytable opening and closing, and free spins.
 */
namespace Plugin.Common.NameConventions
{
    public interface ISoundsNameConvention
    {
        string AnticipationSound { get; }
        string AnticipationSpeedUp { get; }
        string ReelSpinBG { get; }
        string GeneralWin { get; }
        string StopClick { get; }
        string SpinClick { get; }
        string SpinStop { get; }
        string FreeSpinsSoundContainer { get; }
        string Inrease { get; }
        string Decrease { get; }
        string PaytableClosed { get; }
        string PaytableOpened { get; }
        string StartFreeSpins { get; }
    }
}
