/*
 * A popup that plays the Bigwin scene's "show" animation and then closes itself.
 */
namespace BrivaRix.Common.Screens.Popups
{
    public class BigWinPopup : AnimPopup
    {
        public BigWinPopup() : base("Popups/Bigwin", "scene.object"){}
    }
}
