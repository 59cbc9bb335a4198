/*
 * One-button popup with a bool result. InitializeComponents resolves the scene's texts and OK
 * button by id. OnInitialized then registers the OK button with the sound manager and has it close
 * with true. Texts keep whatever the scene file holds, since nothing is assigned here.
 */
using Evtero;
using Evtero.Content;
using Evtero.SceneV2.Widgets;
using Evtero.Scene;
using TextSceneObject = Evtero.Scene.TextSceneObject;

namespace BrivaRix.Common.Screens.Popups
{
	[SceneResource ("Popups/Machine_Download.object", ScreenConstructor.SharedCM)]
	public class MachineDownloadingPopup : Popup<bool>
	{
		protected TextSceneObject _line2;
		protected TextSceneObject _line1;
		protected TextSceneObject _titleText;
		protected TextSceneObject _line0;
		protected Button _okBtn;
		protected Button _closeBtn;
		protected TextSceneObject _btnName;

		protected override void OnInitialized() 
		{
			base.OnInitialized();
            _soundManager.Subscribe(_okBtn);
			// OK always passes true to DoClose.
			_okBtn.Clicked += () => DoClose(true);
		}

		public MachineDownloadingPopup(IContentManager contentManager) : base(contentManager, "Machine_Download.object") 
		{
		}

		protected override void InitializeComponents()
		{
            _line2 = _sceneObject.FindById<TextSceneObject>("line2");
            _line1 = _sceneObject.FindById<TextSceneObject>("line1");
            _titleText = _sceneObject.FindById<TextSceneObject>("TitleText");
            _line0 = _sceneObject.FindById<TextSceneObject>("line0");
            _okBtn = _sceneObject.FindById<Button>("OkBtn");
            _closeBtn = _sceneObject.FindById<Button>("CloseBtn");
            // BtnName is searched under the OK button, not the whole scene.
            _btnName = _okBtn.FindById<TextSceneObject>("BtnName");
            base.InitializeComponents();
		}
	}
}
