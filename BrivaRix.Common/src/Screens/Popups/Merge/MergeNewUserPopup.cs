/*
 * Asks a new player whether to merge this device's progress and closes with a MergePopupResult.
 * InitializeComponents finds the question line and the merge and skip buttons with their labels.
 * OnInitialized writes the texts, subscribes the buttons to sound and maps each click to a result.
 */
using Evtero.Content;
using Evtero.SceneV2.Widgets;
using TextSceneObject = Evtero.Scene.TextSceneObject;

namespace BrivaRix.Common.Screens.Popups.Merge
{
	/// <summary>
	/// Offers a new player to keep this device's progress in the social account just connected:
	/// MERGE closes with Merge, NO THANKS and close with LoginWithoutMerge.
	/// </summary>
	[SceneResource ("Popups/sceneMergeNewUser.object", ScreenConstructor.SharedCM)]
	public class MergeNewUserPopup : Popup<MergePopupResult>
	{
		protected TextSceneObject _line0;
		protected Button _mergeBtn;
		protected Button _skipBtn;
		protected TextSceneObject _mergeBtnName;
		protected TextSceneObject _skipBtnName;

		public MergeNewUserPopup(IContentManager contentManager) : base(contentManager, "sceneMergeNewUser.object")
		{
		}

		protected override void OnInitialized()
		{
			base.OnInitialized();
			_line0.Text = "Keep the progress of this device in your account?";
			_mergeBtnName.Text = "MERGE";
			_skipBtnName.Text = "NO THANKS";
			_soundManager.Subscribe(_mergeBtn);
			_soundManager.Subscribe(_skipBtn);
			// Each button maps to exactly one MergePopupResult value.
			_mergeBtn.Clicked += () => DoClose(MergePopupResult.Merge);
			_skipBtn.Clicked += () => DoClose(MergePopupResult.LoginWithoutMerge);
		}

		protected override void InitializeComponents()
		{
			_line0 = _sceneObject.FindById<TextSceneObject>("line0");
			_mergeBtn = _sceneObject.FindById<Button>("MergeBtn");
			_skipBtn = _sceneObject.FindById<Button>("SkipBtn");
			_mergeBtnName = _mergeBtn.FindById<TextSceneObject>("BtnName");
			// Both labels share the id BtnName, so each is searched under its own button; a
			// scene-wide search could return the wrong one.
			_skipBtnName = _skipBtn.FindById<TextSceneObject>("BtnName");
			base.InitializeComponents();
		}
	}
}
