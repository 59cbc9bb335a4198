/*
 * Shows the progressive bonus result, with the multiplier, the prize and a formula line, and
 * closes with the share checkbox's Down state, or false without a checkbox. InitializeComponents
 * looks up the widgets by fixed ids. Init then fills the texts, sets up the checkbox and hooks the
 * back button. When sharing is inactive the checkbox is hidden and disabled. OnShow raises Show,
 * which starts with an empty handler.
 */
using System;
using BrivaRix.Common.Utils;
using Slots.Common.Utils;
using Evtero;
using Evtero.Content;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;
namespace BrivaRix.Common.Screens.Popups
{
    public class EndProgressBonusPopup : InnerPopup<Boolean>
    {
        public EndProgressBonusPopup(IContentManager popupContentManager, Boolean isSharingActive, Boolean shareEnabled) : base(popupContentManager, "slot/popups/progressbar/win/scene.object")
        {
            _isSharingActive = isSharingActive;
            _isSharingActive = isSharingActive;
            _shareEnabled = shareEnabled;
        }

        private readonly Boolean _isSharingActive;

        private readonly Boolean _shareEnabled;
        private CheckBox _shareCheckbox;
        private Button _backButton;
        private TextSceneObject _totalwinText;
        private TextSceneObject _formulaText;
        private TextSceneObject _multipierText;

        public override void OnShow()
        {
            Show.Invoke();
        }

        public event Action Show = () => { };

        /// <summary>
        /// The formula joins the formatted win amount, the multiplier and the formatted prize. The
        /// multiplier uses the default double formatting of the current culture, so 3 gives "X3"
        /// and 2.5 gives "X2.5" where the period is the decimal sign.
        /// </summary>
        public void Init(double multiplier, double progressivePrize, double winAmount)
        {
            if (_shareCheckbox != null)
            {
                _shareCheckbox.Down = _shareEnabled;

                // Hiding and disabling the checkbox leaves Down at the shareEnabled value, and the
                // back button's handler returns that value.
                if (!_isSharingActive)
                {
                    _shareCheckbox.Active = false;
                    _shareCheckbox.Visible = false;
                }
            }

            // Only the multiplier text is optional; the total-win and formula texts are used
            // without a check, so the scene must contain them.
            if (_multipierText != null)
            {
                _multipierText.Text = "X" + multiplier;
            }

            // The prize is formatted once and used in both the total-win text and the formula.
            var prizeString = progressivePrize.ToCommaSeparatedString();
            _totalwinText.Text = prizeString;

            _formulaText.Text = string.Format("{0} X {1}={2}",
                winAmount.ToCommaSeparatedString()
                , multiplier
                , prizeString
                );

            _backButton.TouchUp += (o, touch, upTouch) => DoClose(_shareCheckbox != null ? _shareCheckbox.Down : false);
        }

        protected override void InitializeComponents()
        {
            _shareCheckbox = _sceneObject.FindById<CheckBox>(FastString.Make("share_checkbox"));
            _backButton = _sceneObject.FindById<Button>(FastString.Make("back_button"));
            _totalwinText = _sceneObject.FindById<TextSceneObject>(FastString.Make("totalwin_text"));
            _formulaText = _sceneObject.FindById<TextSceneObject>(FastString.Make("formula_text"));
            _multipierText = _sceneObject.FindById<TextSceneObject>(FastString.Make("multipier_text"));
        }
    }
}
