/*
 * Popup that introduces contests. All texts are fixed in OnInitialized, and OK closes with true.
 */
using Evtero.Content;
using Evtero.SceneV2.Widgets;
using TextSceneObject = Evtero.Scene.TextSceneObject;

namespace BrivaRix.Common.Screens.Popups.Contests
{
	/// <summary>
	/// Introduces the contests when the lobby first shows them; OK closes it.
	/// </summary>
	[SceneResource ("Popups/sceneContestWelcome.object", ScreenConstructor.SharedCM)]
	public class ContestWelcomePopup : Popup<bool>
	{
		protected TextSceneObject _titleText;
		protected TextSceneObject _line0;
		protected Button _okBtn;
		protected TextSceneObject _btnName;

		protected override void OnInitialized()
		{
			base.OnInitialized();
			_titleText.Text = "Contests";
			_line0.Text = "Play the contest machines, climb the leaderboard and win prizes!";
			_btnName.Text = "OK";
			_soundManager.Subscribe(_okBtn);
			// True is the only result that OK gives.
			_okBtn.Clicked += () => DoClose(true);
		}

		public ContestWelcomePopup(IContentManager contentManager) : base(contentManager, "sceneContestWelcome.object")
		{
		}

		protected override void InitializeComponents()
		{
			_titleText = _sceneObject.FindById<TextSceneObject>("TitleText");
			_line0 = _sceneObject.FindById<TextSceneObject>("line0");
			_okBtn = _sceneObject.FindById<Button>("OkBtn");
			// BtnName is looked up inside the OK button, so the scene must contain OkBtn.
			_btnName = _okBtn.FindById<TextSceneObject>("BtnName");
			base.InitializeComponents();
		}
	}
}
