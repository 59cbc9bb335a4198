/*
 * Object names for one skin's free-spins start popup: the start button and the spin-count text.
 */
namespace Plugin.Common.NameConventions.Renvatra
{
    public class SmStartFreeSpinsPopupNameConvention : IStartFreeSpinsPopupNameConvention
    {
        public string StartButton { get { return "start"; } }
        public string FreeSpinsCountText { get { return "freespin_text"; } }
    }
}
