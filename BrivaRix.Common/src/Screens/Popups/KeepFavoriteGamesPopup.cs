/*
 * Shows a popup with OK and INFO buttons and a bool result: OK closes with false and INFO with
 * true. InitializeComponents resolves every text and button by id. OnInitialized then sets the two
 * button labels and attaches the handlers. OkBtn_Up and OkBtn_Dis let outside code push state
 * events into the OK button.
 */
using Evtero;
using Evtero.Content;
using Evtero.Events;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;
using TextSceneObject = Evtero.Scene.TextSceneObject;

namespace BrivaRix.Common.Screens.Popups
{
	[SceneResource ("Popups/sceneKeepFavoriteGames.object", ScreenConstructor.SharedCM)]
	public class KeepFavoriteGamesPopup : Popup<bool>
	{
		/// <summary>
		/// Set only by the two-argument constructor; the one-argument constructor leaves it null.
		/// </summary>
		private readonly ScreenFactory _screenFactory;
		protected TextSceneObject _lableText;
		protected Button _infoBtn;
		protected Button _okBtn;
		protected TextSceneObject _titleText;
		protected TextSceneObject _line4;
		protected TextSceneObject _line3;
		protected TextSceneObject _line2;
		protected TextSceneObject _line1;
		protected TextSceneObject _line0;
		protected Button _closeBtn;
		protected TextSceneObject _infoBtnBtnName;
		protected TextSceneObject _okBtnBtnName;

		public KeepFavoriteGamesPopup (IContentManager popupContentManager, ScreenFactory screenFactory) 
			:this (popupContentManager)
		{
			_screenFactory = screenFactory;
		}

		protected override void OnInitialized ()
		{
			base.OnInitialized ();
			_okBtnBtnName.Text = "OK";
			_okBtn.Clicked += OkBtnClicked;

			_infoBtnBtnName.Text = "INFO";
			_infoBtn.Clicked += InfoBtnClicked;
			
		}

		private void OkBtnClicked ()
		{
			// OK yields false, while INFO below yields true.
			DoClose (false);

		}

		private async void InfoBtnClicked ()
		{
			DoClose (true);
		}

		public KeepFavoriteGamesPopup(IContentManager contentManager) : base(contentManager, "sceneKeepFavoriteGames.object") 
		{

		}



		public void OkBtn_Up()
		{
			// Posts the event named "up" to the button's state machine. What it changes depends on
			// the states defined for that button.
			_okBtn.StateMachine.PostEvent(new ParamEvent<FastString>("up"));
		}

		public void OkBtn_Dis()
		{
			// Same as OkBtn_Up, but with the event name "dis".
			_okBtn.StateMachine.PostEvent(new ParamEvent<FastString>("dis"));
		}

		protected override void InitializeComponents ()
		{
			_lableText = _sceneObject.FindById<TextSceneObject>("LableText");
			_infoBtn = _sceneObject.FindById<Button>("InfoBtn");
			_okBtn = _sceneObject.FindById<Button>("OkBtn");
			_titleText = _sceneObject.FindById<TextSceneObject>("TitleText");
			_line4 = _sceneObject.FindById<TextSceneObject>("line4");
			_line3 = _sceneObject.FindById<TextSceneObject>("line3");
			_line2 = _sceneObject.FindById<TextSceneObject>("line2");
			_line1 = _sceneObject.FindById<TextSceneObject>("line1");
			_line0 = _sceneObject.FindById<TextSceneObject>("line0");
			_closeBtn = _sceneObject.FindById<Button>("CloseBtn");
			_infoBtnBtnName = _infoBtn.FindById<TextSceneObject>("BtnName");
			_okBtnBtnName = _okBtn.FindById<TextSceneObject>("BtnName");
			base.InitializeComponents ();
		}
	}
}
