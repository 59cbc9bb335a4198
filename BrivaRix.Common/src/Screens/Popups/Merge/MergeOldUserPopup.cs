/*
 * Asks a returning player whether to merge this device's progress and closes with Merge or
 * LoginWithoutMerge. WithOptions stores a first name and the merge-count settings, and ShowOptions
 * turns them into the two text lines. OnInitialized wires the buttons and also calls ShowOptions,
 * so the options can be given either before or after the scene parts exist.
 */
using Evtero.Content;
using Evtero.SceneV2.Widgets;
using TextSceneObject = Evtero.Scene.TextSceneObject;

namespace BrivaRix.Common.Screens.Popups.Merge
{
	/// <summary>
	/// Offers to merge this device's progress into the signed-in social account: MERGE closes with
	/// Merge, NO THANKS and close with LoginWithoutMerge.
	/// </summary>
	[SceneResource ("Popups/sceneMergeOldUser.object", ScreenConstructor.SharedCM)]
	public class MergeOldUserPopup : Popup<MergePopupResult>
	{
		protected TextSceneObject _line0;
		protected TextSceneObject _line1;
		protected Button _mergeBtn;
		protected Button _skipBtn;
		protected TextSceneObject _mergeBtnName;
		protected TextSceneObject _skipBtnName;

		/// <summary>
		/// These values are kept so ShowOptions can apply them whenever the text objects are ready.
		/// </summary>
		private string _firstName;
		private bool _displayAvailableMerges;
		private int _availableMerges;

		public MergeOldUserPopup(IContentManager contentManager) : base(contentManager, "sceneMergeOldUser.object")
		{
		}

		/// <summary>
		/// The count of merges left is shown only when the server asks for it.
		/// </summary>
		public void WithOptions(string firstName, bool displayAvailableMerges, int availableMerges)
		{
			_firstName = firstName;
			_displayAvailableMerges = displayAvailableMerges;
			_availableMerges = availableMerges;
			// _line0 stays null until InitializeComponents has run. Before that, the stored values
			// wait for the ShowOptions call in OnInitialized.
			if (_line0 != null)
			{
				ShowOptions();
			}
		}

		protected override void OnInitialized()
		{
			base.OnInitialized();
			_mergeBtnName.Text = "MERGE";
			_skipBtnName.Text = "NO THANKS";
			_soundManager.Subscribe(_mergeBtn);
			_soundManager.Subscribe(_skipBtn);
			_mergeBtn.Clicked += () => DoClose(MergePopupResult.Merge);
			_skipBtn.Clicked += () => DoClose(MergePopupResult.LoginWithoutMerge);
			ShowOptions();
		}

		private void ShowOptions()
		{
			// A non-empty first name is placed before the question, followed by a comma. A null or
			// empty name uses the sentence without a name.
			_line0.Text = string.IsNullOrEmpty(_firstName)
				? "Merge your progress on this device into your account?"
				: string.Format("{0}, merge your progress on this device into your account?", _firstName);
			// For example, displayAvailableMerges true with a count of 3 shows "Merges left: 3".
			// When it is false, the line is cleared.
			_line1.Text = _displayAvailableMerges ? string.Format("Merges left: {0}", _availableMerges) : string.Empty;
		}

		protected override void InitializeComponents()
		{
			_line0 = _sceneObject.FindById<TextSceneObject>("line0");
			_line1 = _sceneObject.FindById<TextSceneObject>("line1");
			_mergeBtn = _sceneObject.FindById<Button>("MergeBtn");
			_skipBtn = _sceneObject.FindById<Button>("SkipBtn");
			_mergeBtnName = _mergeBtn.FindById<TextSceneObject>("BtnName");
			_skipBtnName = _skipBtn.FindById<TextSceneObject>("BtnName");
			base.InitializeComponents();
		}
	}
}
