/*
 * Shows a fixed maintenance notice and closes with true on OK. InitializeComponents finds the
 * title, one line and the OK button with its label. OnInitialized writes the texts and wires the
 * button.
 */
using Evtero.Content;
using Evtero.SceneV2.Widgets;
using TextSceneObject = Evtero.Scene.TextSceneObject;

namespace BrivaRix.Common.Screens.Popups
{
	/// <summary>
	/// Tells the player the servers are under maintenance; OK closes it so the caller can check
	/// again.
	/// </summary>
	[SceneResource ("Popups/sceneMaintenanceMode.object", ScreenConstructor.SharedCM)]
	public class MaintenanceModePopup : Popup<bool>
	{
		protected TextSceneObject _titleText;
		protected TextSceneObject _line0;
		protected Button _okBtn;
		protected TextSceneObject _btnName;

		protected override void OnInitialized()
		{
			base.OnInitialized();
			// These texts replace whatever the scene carries.
			_titleText.Text = "Maintenance";
			_line0.Text = "We are improving the game. Please try again in a few minutes.";
			_btnName.Text = "OK";
			_soundManager.Subscribe(_okBtn);
			// OK always closes with true, so the value carries no choice.
			_okBtn.Clicked += () => DoClose(true);
		}

		public MaintenanceModePopup(IContentManager contentManager) : base(contentManager, "sceneMaintenanceMode.object")
		{
		}

		protected override void InitializeComponents()
		{
			_titleText = _sceneObject.FindById<TextSceneObject>("TitleText");
			_line0 = _sceneObject.FindById<TextSceneObject>("line0");
			_okBtn = _sceneObject.FindById<Button>("OkBtn");
			// The label is searched under the OK button.
			_btnName = _okBtn.FindById<TextSceneObject>("BtnName");
			base.InitializeComponents();
		}
	}
}
