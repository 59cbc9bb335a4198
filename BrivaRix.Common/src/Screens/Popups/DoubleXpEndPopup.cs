/*
 * Shows a notice popup whose OK button closes it with Unit.Nothing, loading its scene from the
 * path in the SceneResource attribute through the shared content manager. InitializeComponents
 * looks up the text and button objects by id, and OnInitialized uses those fields to set the
 * button caption and wire the click. OkBtn_Up and OkBtn_Dis post the "up" and "dis" events
 * straight to the OK button's own state machine.
 */
using Evtero;

namespace BrivaRix.Common.Screens.Popups
{
    [SceneResource("Popups/sceneDoubleXpLevelUpFasterEnd.object", ScreenConstructor.SharedCM)]
    public class DoubleXpEndPopup : Popup<Unit>
    {
        protected Evtero.Scene.TextSceneObject _line1;
        protected Evtero.Scene.TextSceneObject _line0;
        protected Evtero.Scene.TextSceneObject _titleText0;
        protected Evtero.SceneV2.Widgets.Button _okBtn;
        protected Evtero.SceneV2.Widgets.Button _closeBtn;
        protected Evtero.Scene.TextSceneObject _btnName;

        protected override void OnInitialized()
        {
            // Base initialization runs first; the caption and click handler are set after it.
            base.OnInitialized();

            _btnName.Text = "OK";
            _okBtn.Clicked += () => DoClose(Unit.Nothing);
        }

        public DoubleXpEndPopup(Evtero.Content.IContentManager contentManager)
        : base(contentManager, "sceneDoubleXpLevelUpFasterEnd.object")
        { }

        public void OkBtn_Up()
        {
            _okBtn.StateMachine.PostEvent(new Evtero.Events.ParamEvent<Evtero.FastString>("up"));
        }
        
        public void OkBtn_Dis()
        {
            _okBtn.StateMachine.PostEvent(new Evtero.Events.ParamEvent<Evtero.FastString>("dis"));
        }

        protected override void InitializeComponents()
        {
            _line1 = _sceneObject.FindById<Evtero.Scene.TextSceneObject>((Evtero.FastString) ("line1"));
            _line0 = _sceneObject.FindById<Evtero.Scene.TextSceneObject>((Evtero.FastString) ("line0"));
            _titleText0 = _sceneObject.FindById<Evtero.Scene.TextSceneObject>((Evtero.FastString) ("TitleText0"));
            _okBtn = _sceneObject.FindById<Evtero.SceneV2.Widgets.Button>((Evtero.FastString) ("OkBtn"));
            _closeBtn = _sceneObject.FindById<Evtero.SceneV2.Widgets.Button>((Evtero.FastString) ("CloseBtn"));
            // BtnName is searched inside the OK button rather than the whole scene, so _btnName is
            // that button's own label.
            _btnName = _okBtn.FindById<Evtero.Scene.TextSceneObject>((Evtero.FastString) ("BtnName"));
            // The base lookups run after the local ones.
            base.InitializeComponents();
        }
    }
}
