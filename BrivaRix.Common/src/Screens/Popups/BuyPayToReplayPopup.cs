/*
 * Presents the pay-to-replay offer after a bonus win and turns each button into a
 * PayToReplayPopupResult. Initialize fills the price label, the win amount and a multiplier
 * formula, and ticks the share checkbox by default. OnInitialized maps try to BuyReplayBonusGame
 * and close to Close. It maps back to CloseAndShare or Close, depending on the checkbox as it
 * stands at the moment of the click.
 */
using Evtero.Scene;
using Evtero.SceneV2.Widgets;
using Slots.Common.Lobby.Model.Payments;
using System;
using Plugin.Common;
using Evtero.Content;
using Evtero;


namespace BrivaRix.Common.Screens.Popups
{
	[SceneResourceAttribute(@"Popups/ReplayBonusPopup/scene.object", BrivaRix.Common.Screens.ScreenConstructor.SharedCM)]
	public class BuyPayToReplayPopup
		: Popup<PayToReplayPopupResult>
	{
		// Components
		protected Evtero.Scene.TextSceneObject _formula;
		protected Evtero.Scene.TextSceneObject _line3_2;
		protected Evtero.Scene.TextSceneObject _line4;
		protected Evtero.Scene.TextSceneObject _line3;
		protected Evtero.Scene.TextSceneObject _line2;
		protected Evtero.Scene.TextSceneObject _line0;
		protected Evtero.Scene.TextSceneObject _titleText0;
		protected Evtero.SceneV2.Widgets.CheckBox _shareCheckbox;
		protected Evtero.SceneV2.Widgets.Button _backBtn;
		protected Evtero.SceneV2.Widgets.Button _tryBtn;
		protected Evtero.SceneV2.Widgets.Button _closeBtn;
		protected Evtero.Scene.TextSceneObject _backBtnnameBtn;
		protected Evtero.Scene.TextSceneObject _tryBtnnameBtn;

		public void Initialize(CurrencyInfoBase currencyInfo, double winAmount, double initialBet)
		{
			_tryBtnnameBtn.Text = string.Format("Pay  {0:F2}$ for replay bonus", currencyInfo.cost);
			_titleText0.Text = StringFormater.StringSeparatedByCommaFromNumber(winAmount);
			// The formula divides by the bet, so a zero bet leaves the formula text as it was
			// loaded from the scene. A win of 500 on a bet of 25 gives a multiplier of 20, shown
			// as 20 x 25 = 500 in the helper's number format.
			if(Math.Abs(initialBet) > 0d)
			{
				_formula.Text = StringFormater.StringSeparatedByCommaFromNumber(winAmount/initialBet) + " x " + StringFormater.StringSeparatedByCommaFromNumber(initialBet) + " = " + StringFormater.StringSeparatedByCommaFromNumber(winAmount);
			}
			_shareCheckbox.Down = true;
		}

		protected override void OnInitialized()
		{
			base.OnInitialized();
			_tryBtn.Clicked += () => { DoClose(PayToReplayPopupResult.BuyReplayBonusGame); };
			_closeBtn.Clicked += () => { DoClose(PayToReplayPopupResult.Close); };
			// The checkbox is read when back is clicked, so unticking it after Initialize produces
			// a plain Close.
			_backBtn.Clicked += () => { DoClose(_shareCheckbox.Down ? PayToReplayPopupResult.CloseAndShare : PayToReplayPopupResult.Close); };
		}
	
		public BuyPayToReplayPopup(IContentManager contentManager)
			: base(contentManager, "scene.object")
		{
		}
	
		protected override void InitializeComponents()
		{
			_formula = _sceneObject.FindById<Evtero.Scene.TextSceneObject>("formula");
			_line3_2 = _sceneObject.FindById<Evtero.Scene.TextSceneObject>("line3_2");
			_line4 = _sceneObject.FindById<Evtero.Scene.TextSceneObject>("line4");
			_line3 = _sceneObject.FindById<Evtero.Scene.TextSceneObject>("line3");
			_line2 = _sceneObject.FindById<Evtero.Scene.TextSceneObject>("line2");
			_line0 = _sceneObject.FindById<Evtero.Scene.TextSceneObject>("line0");
			_titleText0 = _sceneObject.FindById<Evtero.Scene.TextSceneObject>("TitleText0");
			_shareCheckbox = _sceneObject.FindById<Evtero.SceneV2.Widgets.CheckBox>("shareCheckbox");
			_backBtn = _sceneObject.FindById<Evtero.SceneV2.Widgets.Button>("backBtn");
			_tryBtn = _sceneObject.FindById<Evtero.SceneV2.Widgets.Button>("tryBtn");
			_closeBtn = _sceneObject.FindById<Evtero.SceneV2.Widgets.Button>("closeBtn");
			// Both buttons hold a child named nameBtn, so each label is searched under its own
			// button and not across the whole scene.
			_backBtnnameBtn = _backBtn.FindById<Evtero.Scene.TextSceneObject>("nameBtn");
			_tryBtnnameBtn = _tryBtn.FindById<Evtero.Scene.TextSceneObject>("nameBtn");
			base.InitializeComponents();
		}
	}
}
