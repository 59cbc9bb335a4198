/*
 * Presents a two-choice popup whose result is an InsufficientFundsPopupResult. Scene objects are
 * looked up by id in InitializeComponents. OnInitialized labels the two buttons and maps them to
 * BuyCoins and Play. The button text is assigned in code here, replacing whatever the scene file
 * holds.
 */
using System;
using Evtero;
using Evtero.Content;
using Evtero.SceneV2.Widgets;
using Evtero.Scene;
using TextSceneObject = Evtero.Scene.TextSceneObject;

namespace BrivaRix.Common.Screens.Popups
{
	[SceneResource ("Popups/sceneInsufficientFunds.object", ScreenConstructor.SharedCM)]
	public class InsufficientFundsPopup : Popup<InsufficientFundsPopupResult>
	{
		protected TextSceneObject _line2;
		protected TextSceneObject _line1;
		protected TextSceneObject _titleText0;
		protected TextSceneObject _line0;
		protected TextSceneObject _titleText1;
		protected Button _buyBtn;
		protected Button _playBtn;
		protected Button _closeBtn;
		protected TextSceneObject _buyBtnBtnName;
		protected TextSceneObject _playBtnBtnName;

		protected override void OnInitialized()
		{
			base.OnInitialized();
			// Each button is registered with the sound manager and gets its handler and label. All
			// of this relies on InitializeComponents having resolved the fields, since a null here
			// would throw.
			_soundManager.Subscribe(_buyBtn);
			_buyBtn.Clicked += BuyCoinsBtnOnClicked;
			_buyBtnBtnName.Text = "BUY COINS NOW";

			_soundManager.Subscribe(_playBtn);
			_playBtn.Clicked += PlayBtnOnClicked;
			_playBtnBtnName.Text = "PLAY";
		}

		private void BuyCoinsBtnOnClicked()
		{
			// The buy button closes with BuyCoins, and the play button below closes with Play.
			DoClose(InsufficientFundsPopupResult.BuyCoins);
		}

		private void PlayBtnOnClicked()
		{
			DoClose(InsufficientFundsPopupResult.Play);
		}


		public InsufficientFundsPopup(IContentManager contentManager) : base(contentManager, "sceneInsufficientFunds.object") 
		{

		}

		protected override void InitializeComponents()
		{
			_line2 = _sceneObject.FindById<TextSceneObject>("line2");
			_line1 = _sceneObject.FindById<TextSceneObject>("line1");
			_titleText0 = _sceneObject.FindById<TextSceneObject>("TitleText0");
			_line0 = _sceneObject.FindById<TextSceneObject>("line0");
			_titleText1 = _sceneObject.FindById<TextSceneObject>("TitleText1");
			_buyBtn = _sceneObject.FindById<Button>("BuyBtn");
			_playBtn = _sceneObject.FindById<Button>("PlayBtn");
			_closeBtn = _sceneObject.FindById<Button>("CloseBtn");
			// Both buttons have a child named BtnName. Searching from each button instead of from
			// _sceneObject keeps the two labels apart.
			_buyBtnBtnName = _buyBtn.FindById<TextSceneObject>("BtnName");
			_playBtnBtnName = _playBtn.FindById<TextSceneObject>("BtnName");
			base.InitializeComponents();
		}
	}
}
