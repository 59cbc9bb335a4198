/*
 * Object names for one skin's free-spins start popup: the "start_button" button and the spin-count
 * text.
 */
namespace Plugin.Common.NameConventions.ValvoRix
{
    public class CcStartFreeSpinsPopupNameConvention : IStartFreeSpinsPopupNameConvention
    {
        public string StartButton { get { return "start_button"; } }
        public string FreeSpinsCountText { get { return "freespin_text"; } }
    }
}
