/*
 * A popup that plays the Five_of_a_kind scene's "show" animation and then closes itself.
 */
namespace BrivaRix.Common.Screens.Popups
{
    public class FiveOfKind : AnimPopup
    {
        public FiveOfKind() : base("Popups/Five_of_a_kind", "scene.object"){}
    }
}
