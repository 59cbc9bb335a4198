/*
 * Shows a try-again popup for the super bonus, whose Try Again button closes it with a true
 * result. InitializeComponents binds the text lines and buttons by scene id, and OnInitialized
 * then attaches the click handler.
 */
using Evtero;
using Evtero.Content;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;

namespace BrivaRix.Common.Screens.Popups.SuperBonus
{
    [SceneResource("Popups/sceneSuperBonusTryAgain.object", ScreenConstructor.SharedCM)]
    public sealed class TryAgainPopup : Popup<bool>
    {
        protected TextSceneObject _line1;
        protected TextSceneObject _line0;
        protected Button _tryAgainBtn;
        protected Button _closeBtn;
        protected TextSceneObject _btnName;
        protected override void OnInitialized()
        {
            base.OnInitialized();
            // Resolves the popup's bool result as true.
            _tryAgainBtn.Clicked += () => DoClose(true);
        }
        public TryAgainPopup(IContentManager contentManager) : base(contentManager, "sceneSuperBonusTryAgain.object")
        {
        }

        protected override void InitializeComponents()
        {
            _line1 = _sceneObject.FindById<TextSceneObject>((FastString)"line1");
            _line0 = _sceneObject.FindById<TextSceneObject>((FastString)"line0");
            _tryAgainBtn = _sceneObject.FindById<Button>((FastString)"TryAgainBtn");
            _closeBtn = _sceneObject.FindById<Button>((FastString)"CloseBtn");
            // Searched under the Try Again button rather than across the whole scene.
            _btnName = _tryAgainBtn.FindById<TextSceneObject>((FastString)"BtnName");
            base.InitializeComponents();
        }
    }
}
