/*
 * Fixed sound names for one slot skin, given through the sound naming interface.
 */
namespace Plugin.Common.NameConventions.Renvatra
{
    public class SmSoundsNameConvention : ISoundsNameConvention
    {
        /// <summary>
        /// A format template with one placeholder for the caller to fill in.
        /// </summary>
        public string AnticipationSound { get { return "anticipation_sound_0_{0}"; } }

        public string AnticipationSpeedUp { get { return "anticipation_speed_up"; } }

        public string ReelSpinBG { get { return "reels_spin"; } }

        public string GeneralWin { get { return "general_win"; } }

        public string StopClick { get { return "stop_click"; } }

        public string SpinStop { get { return "spin_stop"; } }

        /// <summary>
        /// Differs from the other skin's sound convention, which uses "fs_bg" for this member.
        /// </summary>
        public string FreeSpinsSoundContainer { get { return "reels_free_spin"; } }

        public string PaytableOpened { get { return "paytable_click"; } }

        public string Inrease { get { return "increase"; } }

        public string Decrease { get { return "decrease"; } }

        public string SpinClick { get { return "spin_click"; } }

        public string PaytableClosed { get { return "paytable_back_to_game"; } }

        public string StartFreeSpins { get { return "free_spins_close"; } }
    }
}
