/*
 * Popup that greets a guest player on entering a contest. InitializeComponents finds the texts,
 * the avatar and the OK button by id, OnInitialized writes the fixed texts and makes OK close with
 * true, and the chainable SetAvatar and SetName fill in the player's picture and contest name
 * before it is shown.
 */
using BrivaRix.Common.Utils;
using Evtero.Content;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;

namespace BrivaRix.Common.Screens.Popups.Contests
{
	/// <summary>
	/// Shown once per contest to a guest (standalone) player: the built-in avatar and the name the
	/// contest gave them. OK closes it.
	/// </summary>
	[SceneResource ("Popups/sceneContestEnterSa.object", ScreenConstructor.SharedCM)]
	public class ContestEnterForSaUserPopup : Popup<bool>
	{
		protected TextSceneObject _titleText;
		protected TextSceneObject _nameText;
		protected SceneObject _avatar;
		protected Button _okBtn;
		protected TextSceneObject _btnName;

		public ContestEnterForSaUserPopup(IContentManager contentManager) : base(contentManager, "sceneContestEnterSa.object")
		{
		}

		protected override void OnInitialized()
		{
			base.OnInitialized();
			_titleText.Text = "Welcome to the contest!";
			_btnName.Text = "OK";
			_soundManager.Subscribe(_okBtn);
			_okBtn.Clicked += () => DoClose(true);
		}

		/// <summary>
		/// Returns this so that SetAvatar and SetName can be chained in one expression.
		/// </summary>
		public ContestEnterForSaUserPopup SetAvatar(int saImageIndex)
		{
			_avatar.AssingBultinAvatar(saImageIndex);
			return this;
		}

		public ContestEnterForSaUserPopup SetName(string name)
		{
			_nameText.Text = name;
			return this;
		}

		protected override void InitializeComponents()
		{
			_titleText = _sceneObject.FindById<TextSceneObject>("TitleText");
			_nameText = _sceneObject.FindById<TextSceneObject>("NameText");
			_avatar = _sceneObject.FindById<SceneObject>("Avatar");
			_okBtn = _sceneObject.FindById<Button>("OkBtn");
			// BtnName is looked up inside the OK button, so the scene must contain OkBtn.
			_btnName = _okBtn.FindById<TextSceneObject>("BtnName");
			base.InitializeComponents();
		}
	}
}
