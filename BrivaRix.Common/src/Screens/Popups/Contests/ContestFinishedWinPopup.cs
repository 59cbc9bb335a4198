using Evtero.Content;
using Evtero.SceneV2.Widgets;
using Slots.Common.Utils;
using TextSceneObject = Evtero.Scene.TextSceneObject;

namespace BrivaRix.Common.Screens.Popups.Contests
{
	/// <summary>
	/// Shown when a contest ends with a prize for the player: the contest name, the place and the
	/// prize. Collect plays a new contest, sharing too when the share box is ticked; close returns
	/// the empty result.
	/// </summary>
	[SceneResource ("Popups/sceneContestFinishedWin.object", ScreenConstructor.SharedCM)]
	public class ContestFinishedWinPopup : Popup<ContestFinishedWinPopupResult>
	{
		protected TextSceneObject _titleText;
		protected TextSceneObject _rankText;
		protected TextSceneObject _coinsText;
		protected CheckBox _shareCheckbox;
		protected Button _collectBtn;
		protected TextSceneObject _btnName;

		public ContestFinishedWinPopup(IContentManager contentManager) : base(contentManager, "sceneContestFinishedWin.object")
		{
		}

		protected override void OnInitialized()
		{
			base.OnInitialized();
			_btnName.Text = "COLLECT";
			_soundManager.Subscribe(_collectBtn);
			_collectBtn.Clicked += () => DoClose(new ContestFinishedWinPopupResult { PlayNewContest = true, Share = _shareCheckbox.Visible && _shareCheckbox.Down });
		}

		/// <summary>
		/// Without active sharing the share box is hidden, so collecting does not share.
		/// </summary>
		public void SetData(string contestName, int rank, double amount, bool isSharingActive)
		{
			_titleText.Text = contestName;
			_rankText.Text = "#" + rank.ToCommaSeparatedString();
			_coinsText.Text = amount.ToCommaSeparatedString();
			_shareCheckbox.Visible = isSharingActive;
			_shareCheckbox.Down = isSharingActive;
		}

		protected override void OnClosePopupCliked()
		{
			DoClose(new ContestFinishedWinPopupResult());
		}

		protected override void InitializeComponents()
		{
			_titleText = _sceneObject.FindById<TextSceneObject>("TitleText");
			_rankText = _sceneObject.FindById<TextSceneObject>("RankText");
			_coinsText = _sceneObject.FindById<TextSceneObject>("CoinsText");
			_shareCheckbox = _sceneObject.FindById<CheckBox>("shareCheckbox");
			_collectBtn = _sceneObject.FindById<Button>("CollectBtn");
			_btnName = _collectBtn.FindById<TextSceneObject>("BtnName");
			base.InitializeComponents();
		}
	}
}
