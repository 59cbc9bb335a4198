/*
 * Shows an information popup for the super bonus, with an OK button that closes it with a true
 * result. InitializeComponents binds the labels and buttons by scene id. OnInitialized then
 * registers the OK button with the sound manager, hooks up its click and sets its caption.
 */
using Evtero;
using Evtero.Content;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;
using System;

namespace BrivaRix.Common.Screens.Popups.SuperBonus
{
    [SceneResource("Popups/sceneSuperBonusInfo.object", ScreenConstructor.SharedCM)]
    public class SuperBonusInfoPopup : Popup<bool>
    {
        protected TextSceneObject _lableText;
        protected TextSceneObject _titleText0;
        protected TextSceneObject _line1;
        protected TextSceneObject _line0;
        protected Button _okBtn;
        protected Button _closeBtn;
        protected TextSceneObject _btnName;
        protected override void OnInitialized()
        {
            base.OnInitialized();

            // Only the OK button is registered with the sound manager here.
            _soundManager.Subscribe(_okBtn);

            _okBtn.Clicked += () => DoClose(true);
            // Replaces whatever caption the scene gives the nested BtnName text.
            _btnName.Text = "OK";
        }

        public SuperBonusInfoPopup(IContentManager contentManager) : base(contentManager, "sceneSuperBonusInfo.object")
        {
        }

        protected override void InitializeComponents()
        {
            _lableText = _sceneObject.FindById<TextSceneObject>((FastString)"LableText");
            _titleText0 = _sceneObject.FindById<TextSceneObject>((FastString)"TitleText0");
            _line1 = _sceneObject.FindById<TextSceneObject>((FastString)"line1");
            _line0 = _sceneObject.FindById<TextSceneObject>((FastString)"line0");
            _okBtn = _sceneObject.FindById<Button>((FastString)"OkBtn");
            _closeBtn = _sceneObject.FindById<Button>((FastString)"CloseBtn");
            // BtnName is looked up under the OK button, not across the whole scene.
            _btnName = _okBtn.FindById<TextSceneObject>((FastString)"BtnName");
            base.InitializeComponents();
        }
    }
}
