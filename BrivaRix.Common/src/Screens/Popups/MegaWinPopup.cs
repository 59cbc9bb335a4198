/*
 * Plays the Megawin scene, starting its "anim" state instead of the "show" state.
 */
namespace BrivaRix.Common.Screens.Popups
{
    public class MegaWinPopup : AnimPopup
    {
        public MegaWinPopup() : base("Popups/Megawin", "scene.object")
        {
            _stateAnim = "anim";
        }
    }
}
