/*
 * Shows a fixed "MACHINE UNLOCKED!" message and closes with true when OK is clicked. The scene
 * parts are found in InitializeComponents and filled in OnInitialized.
 */
using Evtero.Content;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;

namespace BrivaRix.Common.Screens.Popups
{
    /// <summary>
    /// Confirms an unlocked (bought) machine; OK closes it with true.
    /// </summary>
    [SceneResource("Popups/sceneMachinePurchased.object", ScreenConstructor.SharedCM)]
    public class MachinePurchasedPopup : Popup<bool>
    {
        protected TextSceneObject _titleText;
        protected Button _okBtn;
        protected TextSceneObject _btnName;

        public MachinePurchasedPopup(IContentManager popupContentManager, IGameIconFactory gameIconFactory) : base(popupContentManager, "sceneMachinePurchased.object")
        {
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            // The title is written from code and replaces any text the scene carries.
            _titleText.Text = "MACHINE UNLOCKED!";
            _btnName.Text = "OK";
            _soundManager.Subscribe(_okBtn);
            _okBtn.Clicked += () => DoClose(true);
        }

        protected override void InitializeComponents()
        {
            _titleText = _sceneObject.FindById<TextSceneObject>("TitleText");
            _okBtn = _sceneObject.FindById<Button>("OkBtn");
            // The label is searched under the OK button, so it is that button's BtnName.
            _btnName = _okBtn.FindById<TextSceneObject>("BtnName");
            base.InitializeComponents();
        }
    }
}
