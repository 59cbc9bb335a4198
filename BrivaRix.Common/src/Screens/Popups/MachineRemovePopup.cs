/*
 * Asks whether to remove a machine and reports the choice as a bool. InitializeComponents finds
 * the question line and both buttons with their labels. OnInitialized writes the texts, subscribes
 * the buttons to sound and maps each click to a close value.
 */
using Evtero.Content;
using Evtero.SceneV2.Widgets;
using TextSceneObject = Evtero.Scene.TextSceneObject;

namespace BrivaRix.Common.Screens.Popups
{
	/// <summary>
	/// Asks before a downloaded machine is removed from the device: REMOVE closes with true, KEEP
	/// and close with false.
	/// </summary>
	[SceneResource ("Popups/sceneMachineRemove.object", ScreenConstructor.SharedCM)]
	public class MachineRemovePopup : Popup<bool>
	{
		protected TextSceneObject _line0;
		protected Button _removeBtn;
		protected Button _keepBtn;
		protected TextSceneObject _removeBtnName;
		protected TextSceneObject _keepBtnName;

		protected override void OnInitialized()
		{
			base.OnInitialized();
			_line0.Text = "Remove this machine from your device?";
			_removeBtnName.Text = "REMOVE";
			_keepBtnName.Text = "KEEP";
			_soundManager.Subscribe(_removeBtn);
			_soundManager.Subscribe(_keepBtn);
			// Each button closes with its own value, so the caller tells the two apart only by the
			// bool: true for REMOVE, false for KEEP.
			_removeBtn.Clicked += () => DoClose(true);
			_keepBtn.Clicked += () => DoClose(false);
		}

		public MachineRemovePopup(IContentManager contentManager) : base(contentManager, "sceneMachineRemove.object")
		{
		}

		protected override void InitializeComponents()
		{
			_line0 = _sceneObject.FindById<TextSceneObject>("line0");
			_removeBtn = _sceneObject.FindById<Button>("RemoveBtn");
			_keepBtn = _sceneObject.FindById<Button>("KeepBtn");
			// Both labels use the id BtnName, so each is searched under its own button; a search
			// of the whole scene could not tell them apart.
			_removeBtnName = _removeBtn.FindById<TextSceneObject>("BtnName");
			_keepBtnName = _keepBtn.FindById<TextSceneObject>("BtnName");
			base.InitializeComponents();
		}
	}
}
