/*
 * Shows the scatter win total and closes with true only when the share checkbox is down and
 * sharing is active. InitializeComponents finds the checkbox, back button and total-win text by
 * id. Init then sets up the checkbox, writes the amount and hooks the back button.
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
    public class EndScatterPopup : InnerPopup<Boolean>
    {
        public EndScatterPopup(IContentManager popupContentManager, Boolean shareEnabled, Boolean shareActive)
            : base(popupContentManager, "slot/scatter/scene.object")
        {
            _shareEnabled = shareEnabled;
            _shareActive = shareActive;
        }

        private readonly Boolean _shareEnabled;

        private readonly Boolean _shareActive;

        private CheckBox _share_checkbox;
        private Button _back_button;
        private TextSceneObject _totalwin_text;

        public override void OnShow()
        {
            Show.Invoke();
        }

        public event Action Show = () => { };

        public void Init(Int64 winAmount)
        {
            if (_share_checkbox != null)
            {
                _share_checkbox.Down = _shareEnabled;
                // shareActive controls both whether the checkbox reacts and whether it is shown.
                _share_checkbox.Active = _shareActive;
                _share_checkbox.Visible = _shareActive;
            }

            _totalwin_text.Text = winAmount.ToCommaSeparatedString();

            // The result is ANDed with _shareActive, so a hidden checkbox that is Down still
            // closes with false. Down is read when the touch ends.
            _back_button.TouchUp += (o, touch, upTouch) => DoClose(_share_checkbox.Down && _shareActive);
        }

        protected override void InitializeComponents()
        {
            _share_checkbox = _sceneObject.FindById<CheckBox>(FastString.Make("share_checkbox"));
            _back_button = _sceneObject.FindById<Button>(FastString.Make("back_button"));
            _totalwin_text = _sceneObject.FindById<TextSceneObject>(FastString.Make("totalwin_text"));
   
        }
    }
}
