/*
 * Shows a fixed notice that unplayed machines are removed to save space, and closes with true on
 * OK. InitializeComponents finds the title, the two lines and the OK button with its label.
 * OnInitialized writes the texts and wires the button.
 */
using Evtero.Content;
using Evtero.SceneV2.Widgets;
using TextSceneObject = Evtero.Scene.TextSceneObject;

namespace BrivaRix.Common.Screens.Popups
{
	/// <summary>
	/// Explains that machines not played for a while are removed from the device to free storage
	/// and are downloaded again on the next tap.
	/// </summary>
	[SceneResource ("Popups/sceneMachineManagementInfo.object", ScreenConstructor.SharedCM)]
	public class MachineManagementInfoPopup : Popup<bool>
	{
		protected TextSceneObject _titleText;
		protected TextSceneObject _line0;
		protected TextSceneObject _line1;
		protected Button _okBtn;
		protected TextSceneObject _btnName;

		/// <summary>
		/// The texts are set from code and replace whatever the scene carries.
		/// </summary>
		protected override void OnInitialized()
		{
			base.OnInitialized();
			_titleText.Text = "Free up storage";
			_line0.Text = "Machines you have not played for a while are removed to save space.";
			_line1.Text = "Tap a removed machine to download it again.";
			_btnName.Text = "OK";
			_soundManager.Subscribe(_okBtn);
			// OK is the only button wired here, and it closes with true.
			_okBtn.Clicked += () => DoClose(true);
		}

		public MachineManagementInfoPopup(IContentManager contentManager) : base(contentManager, "sceneMachineManagementInfo.object")
		{
		}

		protected override void InitializeComponents()
		{
			_titleText = _sceneObject.FindById<TextSceneObject>("TitleText");
			_line0 = _sceneObject.FindById<TextSceneObject>("line0");
			_line1 = _sceneObject.FindById<TextSceneObject>("line1");
			_okBtn = _sceneObject.FindById<Button>("OkBtn");
			// The label is searched under the OK button rather than the whole scene.
			_btnName = _okBtn.FindById<TextSceneObject>("BtnName");
			base.InitializeComponents();
		}
	}
}
