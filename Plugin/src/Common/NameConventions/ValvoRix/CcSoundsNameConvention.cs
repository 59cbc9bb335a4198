/*
 * Fixed sound names for one slot skin, given through the sound naming interface.
 */
namespace Plugin.Common.NameConventions.ValvoRix
{
    public class CcSoundsNameConvention : ISoundsNameConvention
    {
        /// <summary>
        /// A format template with one placeholder for the caller to fill in.
        /// </summary>
        public string AnticipationSound { get { return "anticipationSound_0_{0}"; } }

        public string AnticipationSpeedUp { get { return "anticipationSpeedUp"; } }

        public string ReelSpinBG { get { return "reels_spin"; } }

        public string GeneralWin { get { return "general_win"; } }

        public string StopClick { get { return "stop_click"; } }

        public string SpinStop { get { return "spin_stop"; } }

        /// <summary>
        /// Has the same value as the slot convention's background object name.
        /// </summary>
        public string FreeSpinsSoundContainer { get { return "fs_bg"; } }

        public string Inrease { get { return "increase"; } }

        public string Decrease { get { return "decrease"; } }

        public string SpinClick { get { return "spin_click"; } }

        public string PaytableClosed { get { return "paytable_back_to_game"; } }

        public string PaytableOpened { get { return "paytable_click"; } }

        public string StartFreeSpins { get { return "free_spins_close"; } }
    }
}
