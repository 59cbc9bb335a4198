/*
 * Popup for a contest that ended without a prize. InitializeComponents finds the title, the text
 * line, the rank text and both buttons by id. OnInitialized labels both buttons and makes each
 * close with its own ContestFinishedPopupResult value. SetData writes the contest name and the
 * rank.
 */
using Evtero.Content;
using Evtero.SceneV2.Widgets;
using Slots.Common.Utils;
using TextSceneObject = Evtero.Scene.TextSceneObject;

namespace BrivaRix.Common.Screens.Popups.Contests
{
	/// <summary>
	/// Shown when a contest the player took part in ends without a prize: the contest name and the
	/// player's place. Play starts a new contest; back to game and close return BackToGame.
	/// </summary>
	[SceneResource ("Popups/sceneContestFinished.object", ScreenConstructor.SharedCM)]
	public class ContestFinishedPopup : Popup<ContestFinishedPopupResult>
	{
		protected TextSceneObject _titleText;
		protected TextSceneObject _line0;
		protected TextSceneObject _rankText;
		protected Button _playBtn;
		protected Button _backBtn;
		protected TextSceneObject _playBtnBtnName;
		protected TextSceneObject _backBtnBtnName;

		public ContestFinishedPopup(IContentManager contentManager) : base(contentManager, "sceneContestFinished.object")
		{
		}

		protected override void OnInitialized()
		{
			base.OnInitialized();
			_playBtnBtnName.Text = "PLAY NEW CONTEST";
			_backBtnBtnName.Text = "BACK TO GAME";
			_soundManager.Subscribe(_playBtn);
			_soundManager.Subscribe(_backBtn);
			// Each button closes with a different result, so the caller can tell a request for a
			// new contest from a return to the game.
			_playBtn.Clicked += () => DoClose(ContestFinishedPopupResult.PlayNewContest);
			_backBtn.Clicked += () => DoClose(ContestFinishedPopupResult.BackToGame);
		}

		public void SetData(string contestName, int rank)
		{
			_titleText.Text = contestName;
			_line0.Text = "The contest is over. You finished";
			// The rank is shown with a leading "#".
			_rankText.Text = "#" + rank.ToCommaSeparatedString();
		}

		protected override void InitializeComponents()
		{
			_titleText = _sceneObject.FindById<TextSceneObject>("TitleText");
			_line0 = _sceneObject.FindById<TextSceneObject>("line0");
			_rankText = _sceneObject.FindById<TextSceneObject>("RankText");
			_playBtn = _sceneObject.FindById<Button>("PlayBtn");
			_backBtn = _sceneObject.FindById<Button>("BackBtn");
			// Both buttons label a child with the same id BtnName, so each name is looked up
			// inside its own button.
			_playBtnBtnName = _playBtn.FindById<TextSceneObject>("BtnName");
			_backBtnBtnName = _backBtn.FindById<TextSceneObject>("BtnName");
			base.InitializeComponents();
		}
	}
}
