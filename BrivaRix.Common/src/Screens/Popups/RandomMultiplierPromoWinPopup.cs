/*
 * Shows a promo win page with the total win and a "multiplier X base = total" formula. The page is
 * closed by a back button that returns whether the share checkbox is down. Widgets are found by
 * breadth-first name search on each use rather than cached in fields. ConfigurePopup sets the
 * texts, and OnShow switches the page into the win_promo state.
 */
using Evtero.Content;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;
using Plugin.Common;
using Slots.Common.Utils;
using BrivaRix.Common.Utils;

namespace BrivaRix.Common.Screens.Popups
{
    public class RandomMultiplierPromoWinPopup : InnerPopup<bool> {
        private const string PAGE = "page";
        private const string TOTALWIN_TEXT = "totalwin_text";
        private const string FORMULA_TEXT = "formula_text";
        private const string BACK_BUTTON = "back_button";
        private const string SHARE_CHECKBOX = "share_checkbox";
        private const string WIN_PROMO_STATE = "win_promo";

        public RandomMultiplierPromoWinPopup(IContentManager sharedContentManager, string scenePath) :
            base(sharedContentManager, scenePath)
        {

        }

        protected override void OnInitialized() {
            base.OnInitialized ();

            CheckBox shareCheckbox = _sceneObject.BFSearch<CheckBox>(SHARE_CHECKBOX);

            // The checkbox is captured once, and its Down value is read at click time, so the
            // result reflects the final toggle state.
            _sceneObject.BFSearch<Button>(BACK_BUTTON).Clicked += () => DoClose (shareCheckbox.Down);
        }

        public override void OnShow() {
            _sceneObject.BFSearch<SceneObject> (PAGE).PostStateMachineEvent (WIN_PROMO_STATE);
        }

        public void ConfigurePopup(long winAmount, long multiplier) {
            _sceneObject.BFSearch<TextSceneObject> (TOTALWIN_TEXT).Text = StringFormater.StringSeparatedByCommaFromNumber (winAmount);
            // The base is winAmount divided by multiplier as a double, so fractions survive. For
            // example, win 10 and multiplier 4 give "4 X 2.5 = 10" before comma formatting.
            _sceneObject.BFSearch<TextSceneObject> (FORMULA_TEXT).Text = string.Format("{0} X {1} = {2}", 
				multiplier, 
				(winAmount/(double)multiplier).ToCommaSeparatedStringWithFractional(),
				((double)winAmount).ToCommaSeparatedStringWithFractional());
        }
    }

}
