/*
 * Asks whether to log out and returns a LogoutPopupResult. InitializeComponents resolves the texts
 * and buttons by id. OnInitialized registers the cancel and logout buttons with the sound manager
 * and maps them to Cancel and Logout. Button labels come from the scene file, since no text is
 * assigned here.
 */
using Evtero;
using Evtero.Content;
using Evtero.SceneV2.Widgets;
using Evtero.Scene;
using TextSceneObject = Evtero.Scene.TextSceneObject;

namespace BrivaRix.Common.Screens.Popups
{
	[SceneResource ("Popups/Logout.object", ScreenConstructor.SharedCM)]
	public class LogoutPopup : Popup<LogoutPopupResult>
	{
		protected TextSceneObject _line1;
		protected TextSceneObject _line0;
		protected TextSceneObject _titleText1;
		protected TextSceneObject _titleText0;
		protected TextSceneObject _line2;
		protected Button _cancelBtn;
		protected Button _logoutBtn;
		protected Button _closeBtn;
		protected TextSceneObject _cancelBtnBtnName;
		protected TextSceneObject _logoutBtnBtnName;

		protected override void OnInitialized()
		{
			base.OnInitialized();
			_soundManager.Subscribe(_cancelBtn);
			_soundManager.Subscribe(_logoutBtn);
			// CloseBtnOnClicked is attached to the cancel button despite its name, so cancelling
			// yields Cancel.
			_cancelBtn.Clicked += CloseBtnOnClicked;
			_logoutBtn.Clicked += LogoutBtnOnClicked;
		}

		private void LogoutBtnOnClicked()
		{
			// Reached only from the logout button's Clicked event.
			DoClose(LogoutPopupResult.Logout);

		}

		private void CloseBtnOnClicked()
		{
			DoClose(LogoutPopupResult.Cancel);
		}

		public LogoutPopup(IContentManager contentManager) : base(contentManager, "Logout.object") 
		{

		}

		protected override void InitializeComponents()
		{
            _line1 = _sceneObject.FindById<TextSceneObject>("line1");
            _line0 = _sceneObject.FindById<TextSceneObject>("line0");
            _titleText1 = _sceneObject.FindById<TextSceneObject>("TitleText1");
            _titleText0 = _sceneObject.FindById<TextSceneObject>("TitleText0");
            _line2 = _sceneObject.FindById<TextSceneObject>("line2");
            _cancelBtn = _sceneObject.FindById<Button>("CancelBtn");
            _logoutBtn = _sceneObject.FindById<Button>("LogoutBtn");
            _closeBtn = _sceneObject.FindById<Button>("CloseBtn");
            // Each label lookup starts at its own button, since both buttons contain a child with
            // the id BtnName.
            _cancelBtnBtnName = _cancelBtn.FindById<TextSceneObject>("BtnName");
            _logoutBtnBtnName = _logoutBtn.FindById<TextSceneObject>("BtnName");
            base.InitializeComponents();
        }
	}
}
